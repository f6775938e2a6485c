/*
 * Serves embedded documentation files under /docs when they are enabled. An explicit
 * EnableOpenApiDocumentation setting wins, and when it is null the files are served only in the
 * Development environment.
 */
using System.Reflection;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Dalnonix.Cms.Forms.IsolatedApi;

namespace Dalnonix.Cms.Forms.DependencyInjection;

internal static class DocsApplicationBuilderExtensions
{
    public static IApplicationBuilder UseOpenApiDocumentation(this IApplicationBuilder app, Assembly assembly, string baseNamespace)
    {
        var options = app.ApplicationServices
            .GetRequiredService<HostApplicationOptions<DalnonixFormsServiceOptions>>()
            .Value;

        var hostEnvironment = app.ApplicationServices.GetRequiredService<IWebHostEnvironment>();
        bool enableOpenApiDocs = options.EnableOpenApiDocumentation ?? hostEnvironment.IsDevelopment();
        if (enableOpenApiDocs)
        {
            // Embedded resource names are looked up under baseNamespace, so a resource named
            // "<baseNamespace>.index.html" is served at /docs/index.html.
            var fileProvider = new EmbeddedFileProvider(assembly, baseNamespace);

            app.UseStaticFiles(new StaticFileOptions()
            {
                FileProvider = fileProvider,
                RequestPath = new("/docs"),
            });
        }

        return app;
    }
}
