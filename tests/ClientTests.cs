using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Torvovex.RenveRix.Content.Client.Tests;

// Each test starts its own stand-in, so ids count from 1.
public class ClientTests
{
    /// <summary>
    /// Port 0 lets the OS pick a free port, which app.Urls reports once started; the trailing slash
    /// of "/api/" makes the clients' relative routes resolve under the API group.
    /// </summary>
    private static async Task<Uri> StandIn()
    {
        var app = ContentApi.Build(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        return new(app.Urls.First() + "/api/");
    }

    /// <summary>
    /// Runs a call that must fail and returns the status carried by its ApiException.
    /// </summary>
    private static async Task<int> Status(Func<Task> call) => (await Assert.ThrowsAsync<ApiException>(call)).StatusCode;

    [Fact]
    public async Task BaseUrl_MainBannersAndPartnerOffers_ListWithEveryArgument_Crud_Errors()
    {
        var services = new ServiceCollection().AddTemplateContentApiClient($"{await StandIn()}").BuildServiceProvider();
        var (banners, offers) = (services.GetRequiredService<IMainBannerClient>(), services.GetRequiredService<IPartnerOfferClient>());
        // Creates ids 1 to 5: three English "sale" banners (B=1, A=2, C=3), one English "news"
        // banner and one French one.
        foreach (var (title, kind, locale) in new[] { ("B", "sale", "en"), ("A", "sale", "en"), ("C", "sale", "en"), ("D", "news", "en"), ("E", "sale", "fr") })
            await banners.MainBannersPostAsync(new() { Data = new() { ["title"] = title, ["kind"] = kind, ["locale"] = locale } });

        // Locale en and kind sale leave B, A and C; title:desc orders them C, B, A; page 1 of size
        // 2 keeps C and B; fields=title drops kind, so kind reads as null.
        var page = await banners.MainBannersGetAsync("title:desc", null, 1, 2, null, null, "title", filters: JObject.Parse("{'kind':{'$eq':'sale'}}"), locale: "en");
        Assert.Equal([("C", null), ("B", null)], page.Data.Select(e => ((string?)e.Attributes["title"], e.Attributes["kind"])));
        // Total is 3, and pageCount is (3 + 2 - 1) / 2 = 2.
        Assert.Equivalent(new Pagination { Page = 1, PageSize = 2, PageCount = 2, Total = 3 }, page.Meta.Pagination);
        // Start and limit switch the reply to offset form; withCount false omits total; limit -1
        // returns all rows, here only the French banner with id 5.
        var french = await banners.MainBannersGetAsync(null, false, null, null, 0, -1, populate: "*", locale: "fr");
        Assert.Equivalent((new Pagination { Start = 0, Limit = -1 }, 5.0), (french.Meta.Pagination, french.Data.Single().Id));
        // The update merges, so kind and locale stay and only title changes; the first two
        // attributes then read F and sale.
        await banners.MainBannersPutAsync(3, new() { Data = new() { ["title"] = "F" } });
        Assert.Equal(["F", "sale"], (await banners.MainBannersGetAsync(3)).Data.Attributes.PropertyValues().Take(2));
        // Delete replies with the removed id.
        Assert.Equal(3, await banners.MainBannersDeleteAsync(3));
        Assert.Equal(404, await Status(() => banners.MainBannersGetAsync(3)));
        Assert.Equal(400, await Status(() => banners.MainBannersGetAsync(filters: JObject.Parse("{'kind':{'$ne':'sale'}}"))));

        await offers.PartnerOffersPostAsync(new() { Data = new() { ["name"] = "Ten off" } });
        // The put adds percent beside name rather than replacing the entry.
        await offers.PartnerOffersPutAsync(1, new() { Data = new() { ["percent"] = 15 } });
        Assert.Equal(["Ten off", 15], (await offers.PartnerOffersGetAsync(1)).Data.Attributes.PropertyValues());
        Assert.Single((await offers.PartnerOffersGetAsync(sort: "name", paginationpageSize: 1)).Data);
        Assert.Equal(1, await offers.PartnerOffersDeleteAsync(1));
    }

    [Fact]
    public async Task FactoryAndOptions_Upload_LinkUpdateListGetDelete_Errors()
    {
        var address = await StandIn();
        // Built through the factory class without a service collection; the uploader comes from
        // the options overload.
        var banners = new ServiceProviderExtensions.TemplateContentClientFactory(new() { BaseAddress = address }, Options.Create(new RenveRixContentApiClientConfig())).GetClient<IMainBannerClient>();
        var upload = new ServiceCollection().AddTemplateContentApiClient(new RenveRixContentApiClientOptions { BaseAddress = address }).BuildServiceProvider().GetRequiredService<IUpload__FileClient>();
        // Empty banner with id 1, for the upload to attach to.
        await banners.MainBannersPostAsync(new());
        FileParameter File(string name, int size) => new(new MemoryStream(new byte[size]), name, "text/plain");

        // Path "/banners/" is trimmed to the folder "banners/"; ref and refId point at banner 1,
        // so files 1 and 2 are linked to its images field.
        var files = await upload.UploadAsync("/banners/", "1", "api::main-banner.main-banner", "images", [File("a.txt", 10), File("b.txt", 2000)]);
        // Sizes are bytes divided by 1000: 10 gives 0.01 and 2000 gives 2.0.
        Assert.Equal([("/uploads/banners/a.txt", 0.01), ("/uploads/banners/b.txt", 2.0)], files.Select(f => (f.Url, f.Size)));
        // With an id, the upload replaces file 1's data, keeps its folder and merges in the
        // caption.
        await upload.IndexAsync("1", new FileInfo { Caption = "Hi" }, File("c.txt", 5));
        var changed = await upload.FilesGetAsync("1");
        Assert.Equal(("Hi", "/uploads/banners/c.txt", "text/plain"), (changed.Caption, changed.Url, changed.Mime));
        // Populating images expands the stored ids [1, 2] into the current file records, so file 1
        // now shows as c.txt.
        var images = (await banners.MainBannersGetAsync(populate: "images")).Data[0].Attributes["images"]!["data"]!;
        Assert.Equal(["c.txt", "b.txt"], images.Select(f => (string?)f["attributes"]!["name"]));
        // Deleting file 2 leaves only file 1 in the listing.
        await upload.FilesDeleteAsync("2");
        Assert.Equal("c.txt", (await upload.FilesGetAsync()).Single().Name);
        Assert.Equal(404, await Status(() => upload.FilesGetAsync("2")));
    }

    [Fact]
    public async Task UsersRolesAndPermissions_Errors()
    {
        var client = new ServiceCollection().AddTemplateContentApiClient($"{await StandIn()}").BuildServiceProvider().GetRequiredService<IUsersPermissions_Users_and_RolesClient>();
        Assert.NotNull((await client.PermissionsAsync()).Permissions["api::main-banner"]?["controllers"]?["main-banner"]?["find"]);
        // The two default roles hold ids 1 and 2, so Editor gets id 3 and sits at index 2.
        await client.RolesPostAsync(new { name = "Editor", description = "Edits" });
        Assert.Equal("Editor", (await client.RolesGetAsync()).Roles[2]["name"]);
        await client.RolesPutAsync("3", new { name = "Renamed" });
        Assert.Equal("Renamed", (await client.RolesGetAsync("3")).Role["name"]);
        await client.RolesDeleteAsync("3");
        Assert.Equal(2, (await client.RolesGetAsync()).Roles.Count);

        // Replies omit the password, so they compare equal to the listed users.
        var ann = await client.UsersPostAsync(new() { Username = "ann", Email = "ann@x.org", Password = "secret" });
        var bob = await client.UsersPostAsync(new() { Username = "bob", Email = "bob@x.org", Password = "secret" });
        Assert.Equivalent(new[] { ann, bob }, await client.UsersGetAsync());
        // An update may leave out username and password; only the given email changes.
        await client.UsersPutAsync("2", new() { Email = "robert@x.org" });
        Assert.Equal("robert@x.org", (await client.UsersGetAsync("2")).Email);
        // User 1 already has ann's email, so this fails with 400.
        Assert.Equal(400, await Status(() => client.UsersPostAsync(new() { Username = "other", Email = "ann@x.org", Password = "secret" })));
        await client.UsersDeleteAsync("1");
        // Only bob is left.
        Assert.Equal(1, await client.CountAsync());
        Assert.Equal(404, await Status(() => client.UsersGetAsync("1")));
    }

    [Fact]
    public async Task OptionsWithFactory_SignIn_RegisterLogInChangeForgetResetConfirmConnect_Errors()
    {
        var http = new HttpClient();
        // This one HttpClient is passed through the factory, so the Authorization header set on it
        // below applies to the later calls made with it.
        var services = new ServiceCollection().AddTemplateContentApiClient(new RenveRixContentApiClientOptions { BaseAddress = await StandIn(), HttpClientFactory = _ => http }).BuildServiceProvider();
        var auth = services.GetRequiredService<IUsersPermissions__AuthClient>();
        const string email = "sam@x.org";

        await auth.RegisterAsync(new() { Username = "sam", Email = email, Password = "one" });
        var users = services.GetRequiredService<IUsersPermissions_Users_and_RolesClient>();
        // No token is set yet, so /users/me answers 401.
        Assert.Equal(401, await Status(() => users.MeAsync()));
        // Signs in by username and sends the returned token as a Bearer header from here on.
        http.DefaultRequestHeaders.Authorization = new("Bearer", (await auth.LocalAsync(new() { Identifier = "sam", Password = "one" })).Jwt);
        Assert.Equal(email, (await users.MeAsync()).Email);
        await auth.ChangePasswordAsync(new() { CurrentPassword = "one", Password = "two", PasswordConfirmation = "two" });
        // The old password now fails, here signing in by email.
        Assert.Equal(400, await Status(() => auth.LocalAsync(new() { Identifier = email, Password = "one" })));
        await auth.ForgotPasswordAsync(new() { Email = email });
        Assert.Equal(400, await Status(() => auth.ResetPasswordAsync(new() { Code = "wrong", Password = "three", PasswordConfirmation = "three" })));
        await auth.ResetPasswordAsync(new() { Code = ContentApi.Mails[^1].Split(' ')[^1], Password = "three", PasswordConfirmation = "three" });
        await auth.SendEmailConfirmationAsync(new() { Email = email });
        // EmailConfirmationAsync does not throw; a bad token comes back as an Error with status
        // 400.
        Assert.Equal(400, (await auth.EmailConfirmationAsync("wrong")).Error1?.Status);
        await auth.EmailConfirmationAsync(ContentApi.Mails[^1].Split(' ')[^1]);
        // Signing in with the reset password shows the user as confirmed.
        Assert.True((await auth.LocalAsync(new() { Identifier = email, Password = "three" })).User!.Confirmed);
        // Provider routes answer with the disabled error, which is read from Error1 because
        // ConnectAsync accepts any status.
        Assert.Equal("This provider is disabled", (await auth.ConnectAsync("github")).Error1?.Message);
    }
}
