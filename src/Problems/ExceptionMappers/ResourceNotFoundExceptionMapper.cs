/*
 * Maps ResourceNotFoundException, and any subclass of it, to 404 Not Found, so the middleware does
 * not log it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Forms.Core;

namespace Dalnonix.Cms.Forms.Problems.ExceptionMappers
{

    sealed internal class ResourceNotFoundExceptionMapper : ExceptionMapper<ResourceNotFoundException>
    {
        public override void MapException(HttpContext context, ResourceNotFoundException exception, ProblemDetails problem)
        {
            problem.Status = StatusCodes.Status404NotFound;
        }
    }
}
