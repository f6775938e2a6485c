/*
 * Gives API controllers helpers that return problem-details replies carrying a machine-readable
 * "code" extension next to the standard fields. Both helpers build the body through the
 * controller's ProblemDetailsFactory and only then set the code. The caller's code therefore
 * replaces any default code the factory added, such as "InvalidModel" for a 400.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dalnonix.Cms.Forms
{
    [ApiController]
    internal abstract class RestControllerBase : ControllerBase
    {
        /// <summary>
        /// NonAction keeps this public helper from being discovered as a routable endpoint. The
        /// reply status is read back from the built problem, so it is whatever the factory ended up
        /// setting.
        /// </summary>
        [NonAction]
        public virtual ObjectResult ProblemCode(
            string problemCode,
            string? title = null,
            string? detail = null,
            int statusCode = StatusCodes.Status400BadRequest)
        {
            var problemDetails = ProblemDetailsFactory.CreateProblemDetails(
                HttpContext,
                statusCode: statusCode,
                title: title,
                detail: detail);
            problemDetails.Extensions["code"] = problemCode;
            return new ObjectResult(problemDetails)
                { StatusCode = problemDetails.Status };
        }

        [NonAction]
        public virtual ActionResult ValidationProblemCode(
            string problemCode,
            string? title = null,
            string? detail = null,
            int statusCode = StatusCodes.Status400BadRequest,
            ModelStateDictionary? modelStateDictionary = null)
        {
            // With no dictionary supplied, the errors come from the controller's own ModelState,
            // so binding and validation failures of the current request appear in the reply.
            if (modelStateDictionary is null)
            {
                modelStateDictionary = ModelState;
            }
            var problemDetails = ProblemDetailsFactory.CreateValidationProblemDetails(
                HttpContext,
                modelStateDictionary,
                statusCode: statusCode,
                title: title,
                detail: detail);
            problemDetails.Extensions["code"] = problemCode;
            return new ObjectResult(problemDetails)
                { StatusCode = problemDetails.Status };
        }
    }
}
