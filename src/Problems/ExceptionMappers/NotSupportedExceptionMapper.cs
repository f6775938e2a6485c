/*
 * Maps NotSupportedException to 400 with the code "InvalidModel". The code is set explicitly
 * because the factory chose its code while the status was still 500.
 */
using System;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Dalnonix.Cms.Forms.Core;

namespace Dalnonix.Cms.Forms.Problems.ExceptionMappers
{
    sealed internal class NotSupportedExceptionMapper : ExceptionMapper<NotSupportedException>
    {
        public override void MapException(HttpContext context, NotSupportedException exception, ProblemDetails problem)
        {
            problem.ProblemCode(ProblemCodes.InvalidModel);

            problem.Status = StatusCodes.Status400BadRequest;
        }
    }
}
