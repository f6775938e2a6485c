/*
 * Wraps the registered ProblemDetailsFactory so that every problem it creates gets default values.
 * Creation is delegated to the inner factory, and afterwards a missing code is filled in.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dalnonix.Cms.Forms.Problems
{
    internal sealed class ProblemDetailsFactoryDecorator(ProblemDetailsFactory inner) : ProblemDetailsFactory
    {
        private readonly ProblemDetailsFactory _inner = inner;

        public override ProblemDetails CreateProblemDetails(HttpContext httpContext, int? statusCode = null, string? title = null, string? type = null, string? detail = null, string? instance = null)
        {
            // When no instance is given, the request's encoded path and query are used. For
            // example, a request to /_forms/v1/forms?id=5 yields the instance
            // "/_forms/v1/forms?id=5".
            ProblemDetails defaults = _inner.CreateProblemDetails(httpContext, statusCode, title, type, detail, instance ?? httpContext.Request.GetEncodedPathAndQuery());
            SetDefaultDetails(defaults);
            return defaults;
        }

        public override ValidationProblemDetails CreateValidationProblemDetails(HttpContext httpContext, ModelStateDictionary modelStateDictionary, int? statusCode = null, string? title = null, string? type = null, string? detail = null, string? instance = null)
        {
            ValidationProblemDetails defaults = _inner.CreateValidationProblemDetails(httpContext, modelStateDictionary, statusCode, title, type, detail, instance ?? httpContext.Request.GetEncodedPathAndQuery());
            SetDefaultDetails(defaults);
            return defaults;
        }

        private static void SetDefaultDetails(ProblemDetails problemDetails)
        {
            // Only fills a code when none is set yet. A 400 gets "InvalidModel", and any other
            // status is passed an empty code, which leaves the entry absent. Controller helpers
            // and mappers can still overwrite the code later.
            if (problemDetails.ProblemCode() is { Length: 0 })
            {
                problemDetails.ProblemCode(problemDetails.Status is StatusCodes.Status400BadRequest ? ProblemCodes.InvalidModel : "");
            }
        }
    }
}
