#:project ../src/Torvovex.RenveRix.Content.Client.csproj
#:package Microsoft.Extensions.DependencyInjection@10.0.15
// Creates two main banners on the content API at the given base address and prints them sorted by title.
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Torvovex.RenveRix.Content.Client;

var baseAddress = args.FirstOrDefault() ?? "http://127.0.0.1:1337/api/";
var banners = new ServiceCollection().AddTemplateContentApiClient(baseAddress).BuildServiceProvider().GetRequiredService<IMainBannerClient>();
foreach (var title in new[] { "Winter sale", "Autumn deals" })
    await banners.MainBannersPostAsync(new MainBannerRequest { Data = new JObject { ["title"] = title } });

var list = await banners.MainBannersGetAsync(sort: "title");
foreach (var entry in list.Data)
    Console.WriteLine($"{entry.Id}: {entry.Attributes["title"]}");
Console.WriteLine($"{list.Meta.Pagination.Total} banners");
