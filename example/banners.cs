/*
 * Posts two main banners, "Winter sale" and "Autumn deals", through a banner client set up from
 * the first command-line argument, then prints the id and title of each listed banner in title
 * order.
 */
#:project ../src/Torvovex.RenveRix.Content.Client.csproj
#:package Microsoft.Extensions.DependencyInjection@10.0.15
using Microsoft.Extensions.DependencyInjection;
using Torvovex.RenveRix.Content.Client;

var banners = new ServiceCollection().AddTemplateContentApiClient(args[0]).BuildServiceProvider().GetRequiredService<IMainBannerClient>();
foreach (var title in new[] { "Winter sale", "Autumn deals" })
    await banners.MainBannersPostAsync(new() { Data = new() { ["title"] = title } });
foreach (var entry in (await banners.MainBannersGetAsync(sort: "title")).Data)
    Console.WriteLine($"{entry.Id}: {entry.Attributes["title"]}");
