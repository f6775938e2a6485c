/*
 * Adds ProblemDetailsMiddleware to the request pipeline. It handles only the status codes and
 * exceptions coming from components added after this call.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.AspNetCore.Builder;

namespace Dalnonix.Cms.Forms.Problems
{
    [SuppressMessage("Roslynator Configuration", "RCS1149:Parameter name should be the same as type name (camel-cased).", Justification = "This is the pattern in .net.")]
    internal static class ProblemDetailsApplicationBuilderExtensions
    {
        public static IApplicationBuilder UseProblemDetails(this IApplicationBuilder app)
        {
            return app.UseMiddleware<ProblemDetailsMiddleware>();
        }
    }
}
