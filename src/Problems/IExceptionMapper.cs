/*
 * Lets a handler fill in the given ProblemDetails for an exception it recognizes.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Forms.Problems;

internal interface IExceptionMapper
{
    bool TryMapException(
        HttpContext context,
        Exception exception,
        ProblemDetails problem);
}
