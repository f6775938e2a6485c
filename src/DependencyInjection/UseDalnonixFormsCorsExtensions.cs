/*
 * Adds CORS middleware only when the configured form policy lists at least one origin, and
 * otherwise adds no CORS headers. The policy allows any method and header, allows credentials when
 * configured, and checks each request origin against the list.
 */
using Microsoft.AspNetCore.Cors.Infrastructure;
using Dalnonix.Cms.Forms.IsolatedApi;

namespace Dalnonix.Cms.Forms.DependencyInjection;

internal static class UseDalnonixFormsCorsExtensions
{
    public static IApplicationBuilder UseDalnonixFormsCors(this IApplicationBuilder app)
    {
        var options = app.ApplicationServices
            .GetRequiredService<HostApplicationOptions<DalnonixFormsServiceOptions>>()
            .Value;

        if (options.FormCorsPolicy is not null && options.FormCorsPolicy.AllowOrigins.Count > 0)
        {
            app.UseCors(builder => CreatePolicyBuilder(builder, options));
        }

        return app;
    }

    private static void CreatePolicyBuilder(CorsPolicyBuilder builder, DalnonixFormsServiceOptions options)
    {
        if (options.FormCorsPolicy is not null && options.FormCorsPolicy.AllowOrigins.Count > 0)
        {
            builder
                .AllowAnyMethod()
                .AllowAnyHeader();

            if (options.FormCorsPolicy.AllowCredentials)
            {
                builder.AllowCredentials();
            }

            // A "*" entry allows every origin; otherwise the origin must equal an entry exactly,
            // so one that differs only in letter case is refused.
            builder.SetIsOriginAllowed((string host) => options.FormCorsPolicy.AllowOrigins.Contains("*") || options.FormCorsPolicy.AllowOrigins.Any(o => o == host));
        }
    }
}
