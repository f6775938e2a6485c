/*
 * Base class for mappers that handle one exception type. TryMapException does the type check, and
 * subclasses only write the typed MapException.
 */
using System;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Forms.Problems
{
    internal abstract class ExceptionMapper<TException> : IExceptionMapper
        where TException : Exception
    {
        public abstract void MapException(HttpContext context, TException exception, ProblemDetails problem);

        public bool TryMapException(HttpContext context, Exception exception, ProblemDetails problem)
        {
            // The type test also matches subclasses of TException. The return value tells
            // ExceptionMapper to stop at this mapper.
            if (exception is TException specificException)
            {
                MapException(context, specificException, problem);
                return true;
            }

            return false;
        }
    }
}
