/*
 * Maps AccessDeniedException, and any subclass of it, to 403 Forbidden while leaving the detail
 * and code unchanged.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Forms.Core;

namespace Dalnonix.Cms.Forms.Problems.ExceptionMappers
{

    sealed internal class AccessDeniedExceptionMapper : ExceptionMapper<AccessDeniedException>
    {
        public override void MapException(HttpContext context, AccessDeniedException exception, ProblemDetails problem)
        {
            problem.Status = StatusCodes.Status403Forbidden;
        }
    }
}
