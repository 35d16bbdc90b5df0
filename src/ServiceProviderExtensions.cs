/*
 * Registers every content API client in dependency injection. Both overloads ask GetClientTypes
 * for pairs of a concrete class and its specific client interface. For each pair they add a
 * descriptor whose factory builds the class with ActivatorUtilities, passing an HttpClient
 * explicitly and resolving other constructor parameters from the provider.
 * TemplateContentClientFactory instead builds a client directly from a held HttpClient and
 * options.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Torvovex.RenveRix.Content.Client;

public static class ServiceProviderExtensions
{
    private static readonly Type ClientInterfaceType = typeof(IRenveRixContentApiClient);
    public static IServiceCollection AddTemplateContentApiClient(this IServiceCollection builder, string baseUrl, ServiceLifetime lifetime = ServiceLifetime.Scoped)
    {
        // A single HttpClient made here is shared by every client type and every resolution,
        // whatever the lifetime. A malformed baseUrl makes new Uri throw at registration.
        var client = new HttpClient
        {
            BaseAddress = new Uri(baseUrl)
        };
        
        // Registers the IOptions<> services, so client constructors that take options can be
        // resolved.
        builder.AddOptions();
        var clientTypes = GetClientTypes();
        
        foreach (var (interfaceType, implType) in clientTypes)
        {
            builder.Add(new ServiceDescriptor(interfaceType, sp =>
            {
                return ActivatorUtilities.CreateInstance(sp, implType, client);
            }, lifetime));
        }

        return builder;
    }

    public static IServiceCollection AddTemplateContentApiClient(this IServiceCollection builder, RenveRixContentApiClientOptions options, ServiceLifetime lifetime = ServiceLifetime.Scoped)
    {
        // A fallback client exists only when no factory was given at registration. It is then
        // shared like the client in the other overload.
        HttpClient? fallbackClient = null;
        if (options.HttpClientFactory == null)
        {
            fallbackClient = new HttpClient
            {
                BaseAddress = options.BaseAddress
            };
        }
        
        builder.AddOptions();
        var clientTypes = GetClientTypes();
        
        foreach (var (interfaceType, implType) in clientTypes)
        {
            builder.Add(new ServiceDescriptor(interfaceType, sp =>
            {
                // The factory is checked on each resolution, not captured. If it was set at
                // registration and later cleared, neither branch applies and the throw below runs.
                if (options.HttpClientFactory != null)
                {
                    var client = options.HttpClientFactory.Invoke(sp);
                    // The factory's client is given options.BaseAddress unless it has it already (a
                    // used client refuses the change), so any address set inside the factory is lost.
                    if (client.BaseAddress != options.BaseAddress)
                    {
                        client.BaseAddress = options.BaseAddress;
                    }
                    
                    return ActivatorUtilities.CreateInstance(sp, implType, client);
                }

                if (fallbackClient != null)
                {
                    return ActivatorUtilities.CreateInstance(sp, implType, fallbackClient);
                }
                
                throw new InvalidOperationException("Failed to initialize a client. Ensure client options is correct.");
            }, lifetime));
        }

        return builder;
    }

    /// <summary>
    /// A class MainBannerClient : IMainBannerClient yields the pair (IMainBannerClient,
    /// MainBannerClient). A class that implements only the base interface gets null and is dropped.
    /// Where a class has several derived interfaces, only the first one returned is registered.
    /// </summary>
    private static IEnumerable<(Type InterfaceType, Type Implementation)> GetClientTypes()
    {
        return ClientInterfaceType
            .Assembly
            .GetTypes()
            .Where(x => x is { IsClass: true, IsAbstract: false } && ClientInterfaceType.IsAssignableFrom(x))
            .Select(impl => (
                impl.GetInterfaces().FirstOrDefault(iface => iface != ClientInterfaceType && ClientInterfaceType.IsAssignableFrom(iface)), impl))
            .Where(x => x.Item1 != null)!;
    }

    public class TemplateContentClientFactory
    {
        private readonly HttpClient _httpClient;
        private readonly IOptions<RenveRixContentApiClientConfig> _options;

        public TemplateContentClientFactory(HttpClient httpClient, IOptions<RenveRixContentApiClientConfig> options)
        {
            _httpClient = httpClient;
            _options = options;
        }
        
        public T GetClient<T>() where T : IRenveRixContentApiClient
        {
            // Takes the first concrete class in that assembly assignable to T, so T needs at least
            // one such implementation.
            var clientType = ClientInterfaceType
                .Assembly
                .GetTypes()
                .FirstOrDefault(x => x is { IsClass: true, IsAbstract: false } && typeof(T).IsAssignableFrom(x));

            // Arguments go positionally, so the class needs a constructor taking the options and
            // then the HttpClient. Nothing is resolved from a service provider here.
            return (T)Activator.CreateInstance(clientType!, _options, _httpClient)!;
        }
    }
}
