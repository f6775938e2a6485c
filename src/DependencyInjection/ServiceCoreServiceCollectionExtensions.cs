/*
 * Two configuration helpers: one turns on indented JSON output in development only, and the other
 * makes generated URLs and query strings lowercase.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace Dalnonix.Cms.Forms.DependencyInjection;

internal static class ServiceCoreServiceCollectionExtensions
{
    public static IServiceCollection ConfigureJsonOptions(this IServiceCollection services, bool isDevelopment)
    {
        services.Configure<JsonOptions>(options =>
        {
            if (isDevelopment)
            {
                // Other environments keep compact output.
                options.JsonSerializerOptions.WriteIndented = true;
            }
        });

        return services;
    }

    public static IServiceCollection ConfigureRouteOptions(this IServiceCollection services)
    {
        services.Configure<RouteOptions>(options =>
        {
            // we don't want web servers to have to sort the case of our URLs.
            options.LowercaseUrls = true;
            // Lowercasing query strings takes effect only together with LowercaseUrls, so both are
            // set.
            options.LowercaseQueryStrings = true;
        });

        return services;
    }
}
