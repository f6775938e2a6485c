/*
 * Serves HEAD requests by running the pipeline as a GET with the response body discarded.
 * Endpoints that only handle GET therefore also answer HEAD, and the headers they set are kept.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;

namespace Dalnonix.Cms.Forms.IsolatedApi
{
    internal sealed class HeadMethodMiddleware(RequestDelegate next)
    {
        private readonly RequestDelegate _next = next ?? throw new ArgumentNullException(nameof(next));

        public async Task Invoke(HttpContext context)
        {
            bool methodSwitched = false;
            if (HttpMethods.IsHead(context.Request.Method))
            {
                context.Request.Method = HttpMethods.Get;
                // Anything written to the body goes to Stream.Null, so the HEAD reply carries no
                // body.
                context.Response.Body = Stream.Null;
                methodSwitched = true;
            }

            await _next(context);

            if (methodSwitched)
            {
                // Restores the original method, so code that inspects the request after this
                // middleware sees HEAD again.
                context.Request.Method = HttpMethods.Head;
            }
        }
    }
}
