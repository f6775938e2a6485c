/*
 * Maps InvalidSubmitOperationException, and any subclass of it, to 400 Bad Request. The code stays
 * as the factory set it before the status changed.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Forms.Core.Model;

namespace Dalnonix.Cms.Forms.Problems.ExceptionMappers
{

    sealed internal class InvalidSubmitOperationExceptionMapper : ExceptionMapper<InvalidSubmitOperationException>
    {
        public override void MapException(HttpContext context, InvalidSubmitOperationException exception, ProblemDetails problem)
        {
            problem.Status = StatusCodes.Status400BadRequest;
        }
    }
}
