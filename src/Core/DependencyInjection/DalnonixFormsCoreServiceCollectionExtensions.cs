/*
 * Registers the forms core in the host container: its options, bound from the configuration
 * section "Dalnonix:Forms:Core", and the in-memory form repository as a singleton.
 */
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Dalnonix.Cms.Forms.Core.DependencyInjection;

public static class DalnonixFormsCoreServiceCollectionExtensions
{
    private const string ConfigSectionPath = "Dalnonix:Forms:Core";

    public static IServiceCollection AddDalnonixFormsCore(this IServiceCollection services)
    {
        services.AddOptions<DalnonixFormsCoreOptions>()
            .BindConfiguration(ConfigSectionPath);

        services.TryAddSingleton<IFormRepository, FormRepository>();

        return services;
    }
}
