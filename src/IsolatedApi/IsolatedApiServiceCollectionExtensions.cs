/*
 * Adds the isolated API to a service collection, and sets up which controllers the main
 * application and the API host each see. AddIsolatedApi takes the API assembly out of the main
 * application's MVC parts, so its controllers are not exposed there. It then registers the startup
 * filter that builds the API host. Inside the API host, AddInternalApiControllers adds controllers
 * together with a feature provider tied to the same assembly.
 */
using System.Reflection;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Dalnonix.Cms.Forms.IsolatedApi;

internal static class IsolatedApiServiceCollectionExtensions
{
    /// <summary>
    /// Must be called after ASP.NET Core MVC has been added to the main collection, or the
    /// ApplicationPartManager lookup throws.
    /// </summary>
    public static void AddIsolatedApi<TApiAssemblyType>(this IServiceCollection services, string basePath, Action<IsolatedHostBuilderContext, IServiceCollection> configureServices, Action<IApplicationBuilder> configure)
    {
        services.ConfigureApplicationPartManager(manager =>
        {
            // Removes the default application part, which will prevent the default controllers
            manager.RemoveApplicationPart(typeof(TApiAssemblyType).Assembly);
        });

        services.TryAddSingleton(typeof(HostApplicationOptions<>));
        // TryAddEnumerable skips a second descriptor with the same implementation type, so calling
        // this twice for the same assembly type keeps only the first filter.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IStartupFilter>(new IsolatedApiHost<TApiAssemblyType>(basePath, configureServices, configure)));
    }

    /// <summary>
    /// Called on the API host's service collection; the feature provider decides which controller
    /// types from TControllerAssembly become endpoints there.
    /// </summary>
    public static IMvcBuilder AddInternalApiControllers<TControllerAssembly>(this IServiceCollection services)
    {
        IMvcBuilder mvcBuilder = services.AddControllers();
        mvcBuilder.ConfigureApplicationPartManager(manager =>
        {
            // Add application part from custom types
            manager.FeatureProviders.Add(new InternalApiControllerFeatureProvider<TControllerAssembly>());
        });

        return mvcBuilder;
    }

    private static IServiceCollection ConfigureApplicationPartManager(this IServiceCollection services, Action<ApplicationPartManager> config)
    {
        // Finds the ApplicationPartManager that was registered as an instance while services were
        // still being configured. There is no built provider yet, so reading the descriptor is the
        // only way to change it at this point.
        if (services.FirstOrDefault(x => x.ServiceType == typeof(ApplicationPartManager))?.ImplementationInstance is ApplicationPartManager manager)
        {
            config(manager);
        }
        else
        {
            throw new InvalidOperationException("Unable to access the ApplicationPartManager in the service collection. Ensure that ASP.NET Core was added.");
        }

        return services;
    }

    private static ApplicationPartManager RemoveApplicationPart(this ApplicationPartManager manager, Assembly assembly)
    {
        // Only the first AssemblyPart for the assembly is removed; if none exists the manager is
        // returned unchanged.
        AssemblyPart? applicationPart = manager.ApplicationParts.OfType<AssemblyPart>().FirstOrDefault(x => x.Assembly == assembly);
        if (applicationPart != null)
        {
            _ = manager.ApplicationParts.Remove(applicationPart);
        }

        return manager;
    }
}
