using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Torvovex.RenveRix.Content.Client.Tests;

public class ClientTests
{
    private static readonly Task<string> BaseAddress = StartStandIn();

    private static async Task<string> StartStandIn()
    {
        var app = ContentApi.Build(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        return app.Urls.First() + "/api/";
    }

    private static async Task<T> Resolve<T>() where T : notnull =>
        new ServiceCollection().AddTemplateContentApiClient(await BaseAddress).BuildServiceProvider().GetRequiredService<T>();

    private static JObject Eq(string field, string value) => new() { [field] = new JObject { ["$eq"] = value } };

    [Fact]
    public async Task BaseUrlRegistration_MainBanners_ListWithEveryQueryArgument_AndCrud()
    {
        var banners = await Resolve<IMainBannerClient>();
        var tag = Guid.NewGuid().ToString();
        foreach (var (title, order, locale) in new[] { ("B", 2, "en"), ("A", 10, "en"), ("C", 3, "en"), ("D", 4, "fr") })
            await banners.MainBannersPostAsync(new() { Data = new() { ["title"] = title, ["order"] = order, ["tag"] = tag, ["locale"] = locale } });

        var page = await banners.MainBannersGetAsync(sort: "order:desc", paginationpage: 1, paginationpageSize: 2, fields: "title,order", filters: Eq("tag", tag), locale: "en");
        Assert.Equal(["A", "C"], page.Data.Select(e => (string?)e.Attributes["title"]));
        Assert.Null(page.Data[0].Attributes["tag"]);
        Assert.Equivalent(new Pagination { Page = 1, PageSize = 2, PageCount = 2, Total = 3 }, page.Meta.Pagination);
        var offset = await banners.MainBannersGetAsync(sort: "title", paginationwithCount: false, paginationstart: 1, paginationlimit: -1, populate: "*", filters: Eq("tag", tag));
        Assert.Equal(["B", "C"], offset.Data.Select(e => (string?)e.Attributes["title"]));
        Assert.Equivalent(new Pagination { Start = 1, Limit = -1 }, offset.Meta.Pagination);
        Assert.Equal("D", (string?)(await banners.MainBannersGetAsync(filters: Eq("tag", tag), locale: "fr")).Data.Single().Attributes["title"]);

        var id = page.Data[0].Id;
        await banners.MainBannersPutAsync(id, new() { Data = new() { ["title"] = "E" } });
        var updated = (await banners.MainBannersGetAsync(id)).Data.Attributes;
        Assert.Equal(("E", 10), ((string?)updated["title"], (int)updated["order"]!));
        Assert.Equal((long)id, await banners.MainBannersDeleteAsync(id));
    }

    [Fact]
    public async Task OptionsRegistration_PartnerOffers_Crud()
    {
        var address = new Uri(await BaseAddress);
        foreach (var options in new RenveRixContentApiClientOptions[] { new() { BaseAddress = address }, new() { BaseAddress = address, HttpClientFactory = _ => new HttpClient() } })
        {
            var offers = new ServiceCollection().AddTemplateContentApiClient(options).BuildServiceProvider().GetRequiredService<IPartnerOfferClient>();
            var id = (await offers.PartnerOffersPostAsync(new() { Data = new() { ["name"] = "Ten off", ["percent"] = 10 } })).Data.Id;
            await offers.PartnerOffersPutAsync(id, new() { Data = new() { ["percent"] = 15 } });
            var offer = (await offers.PartnerOffersGetAsync(id)).Data.Attributes;
            Assert.Equal(("Ten off", 15), ((string?)offer["name"], (int)offer["percent"]!));
            Assert.Contains((await offers.PartnerOffersGetAsync(sort: "id:desc")).Data, e => e.Id == id);
            Assert.Equal((long)id, await offers.PartnerOffersDeleteAsync(id));
            Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => offers.PartnerOffersGetAsync(id))).StatusCode);
        }
    }

    [Fact]
    public async Task Factory_GetsAWorkingClient()
    {
        var factory = new ServiceProviderExtensions.TemplateContentClientFactory(new HttpClient { BaseAddress = new(await BaseAddress) }, Options.Create(new RenveRixContentApiClientConfig()));
        var banners = factory.GetClient<IMainBannerClient>();
        var id = (await banners.MainBannersPostAsync(new() { Data = new() { ["title"] = "From factory" } })).Data.Id;
        Assert.Equal("From factory", (string?)(await banners.MainBannersGetAsync(id)).Data.Attributes["title"]);
    }

    [Fact]
    public async Task Upload_LinksFilesToABannerField_UpdatesListsAndDeletes()
    {
        var upload = await Resolve<IUpload__FileClient>();
        var banners = await Resolve<IMainBannerClient>();
        var title = Guid.NewGuid().ToString();
        var id = (await banners.MainBannersPostAsync(new() { Data = new() { ["title"] = title } })).Data.Id;
        FileParameter File(string name, int size) => new(new MemoryStream(new byte[size]), name, "text/plain");

        var uploaded = (await upload.UploadAsync("/banners/", $"{id}", "api::main-banner.main-banner", "images", [File("a.txt", 10), File("b.txt", 2000)])).ToList();
        Assert.Equal([("/uploads/banners/a.txt", 0.01), ("/uploads/banners/b.txt", 2.0)], uploaded.Select(f => (f.Url, f.Size)));
        var changed = (await upload.IndexAsync($"{uploaded[0].Id}", new FileInfo { Caption = "Greeting" }, File("c.txt", 5))).Single();
        Assert.Equal(("c.txt", "Greeting", "/uploads/banners/c.txt", "text/plain"), (changed.Name, changed.Caption, changed.Url, changed.Mime));
        Assert.Equal("Greeting", (await upload.FilesGetAsync($"{changed.Id}")).Caption);

        var images = (await banners.MainBannersGetAsync(populate: "images", filters: Eq("title", title))).Data.Single().Attributes["images"]!["data"]!;
        Assert.Equal(["c.txt", "b.txt"], images.Select(f => (string?)f["attributes"]!["name"]));
        var count = (await upload.FilesGetAsync()).Count;
        Assert.Equal("b.txt", (await upload.FilesDeleteAsync($"{uploaded[1].Id}")).Name);
        Assert.Equal(count - 1, (await upload.FilesGetAsync()).Count);
    }

    [Fact]
    public async Task ErrorAnswers_ThrowApiExceptionWithTheStatus()
    {
        async Task<int> Status(Func<Task> call) => (await Assert.ThrowsAsync<ApiException>(call)).StatusCode;
        var banners = await Resolve<IMainBannerClient>();
        Assert.Equal(404, await Status(() => banners.MainBannersGetAsync(987654)));
        Assert.Equal(400, await Status(() => banners.MainBannersGetAsync(filters: new JObject { ["title"] = new JObject { ["$ne"] = "A" } })));
        Assert.Equal(404, await Status(async () => await (await Resolve<IUpload__FileClient>()).FilesGetAsync("987654")));
    }
}
