/*
 * Registers the forms service: its options, an isolated API under "/_forms/v1" with its own
 * services and pipeline, and the core forms services in the host container. Route constraints and
 * the multipart limit are set inside the isolated container. The isolated pipeline adds
 * documentation, then CORS, then a per-request body size limit, in that order.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Dalnonix.Cms.Forms.Content;
using Dalnonix.Cms.Forms.Core.DependencyInjection;
using Dalnonix.Cms.Forms.IsolatedApi;

namespace Dalnonix.Cms.Forms.DependencyInjection;

/// <summary>
/// Provides extension methods for configuring Dalnonix Forms Service for an <see cref="IServiceCollection"/>.
/// </summary>
public static class DalnonixFormsServiceCollectionExtensions
{
    private const string ConfigSectionPath = "Dalnonix:Forms:Service";

    /// <summary>
    /// Adds Core Dalnonix Forms Service on the specified <see cref="IServiceCollection"/>.
    /// </summary>
    /// <param name="services">The collection of services to add teh forms service to.</param>
    /// <param name="options">The configuration options to apply for the forms service.</param>
    /// <returns>The configured <see cref="IServiceCollection"/> instance.</returns>
    /// <exception cref="ArgumentNullException">Thrown when the <paramref name="options"/> to <see langword="null"/>.</exception>
    public static IServiceCollection AddDalnonixFormsService(this IServiceCollection services, Action<DalnonixFormsServiceOptions> options)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(options);

        // The configuration section is bound first and the delegate runs after it, so values set
        // in code override configuration; data-annotation validation runs at startup, so invalid
        // settings stop the host before the first request.
        services.AddOptions<DalnonixFormsServiceOptions>()
            .BindConfiguration(ConfigSectionPath)
            .Configure(options)
            .ValidateOnStart()
            .ValidateDataAnnotations();

        services.AddIsolatedApi<DalnonixFormsServiceOptions>(
            basePath: ServiceInfo.BasePath,
            (IsolatedHostBuilderContext ctx, IServiceCollection s) =>
            {
                s.Configure<RouteOptions>(o =>
                {
                    // These names become usable in route templates as {name:formKey} and
                    // {name:submissionKey}; Add throws if a name is already mapped.
                    o.ConstraintMap.Add(FormKeyRouteConstraint.Key, typeof(FormKeyRouteConstraint));
                    o.ConstraintMap.Add(SubmissionKeyRouteConstraint.Key, typeof(SubmissionKeyRouteConstraint));
                });

                // Reads the host application's FormOptions and copies its MultipartBodyLengthLimit
                // into the isolated container, so both apply the same multipart limit.
                var formOptions = ctx.HostApplicationServices.GetRequiredService<IOptions<FormOptions>>();
                s.Configure<FormOptions>(x => x.MultipartBodyLengthLimit = formOptions.Value.MultipartBodyLengthLimit);
            },
            (IApplicationBuilder app) =>
            {
                // Apply OpenAPI Docs
                app.UseOpenApiDocumentation(typeof(DalnonixFormsServiceOptions).Assembly, $"{nameof(Dalnonix)}.{nameof(Cms)}.{nameof(Forms)}");

                // Apply CORS
                app.UseDalnonixFormsCors();

                // Set Request body size configuration from resolved value
                app.Use(next => context =>
                {
                    // Runs on every request before later middleware reads the body; when the
                    // server exposes no size feature, the limit is left unchanged.
                    var options = context.RequestServices.GetRequiredService<HostApplicationOptions<DalnonixFormsServiceOptions>>();
                    var maxRequestBodySizeFeature = context.Features.Get<IHttpMaxRequestBodySizeFeature>();
                    if (maxRequestBodySizeFeature is not null)
                    {
                        maxRequestBodySizeFeature.MaxRequestBodySize = options.Value.MaxRequestBodySize;
                    }

                    return next(context);
                });
            });

        services.AddDalnonixFormsCore();

        return services;
    }
}
