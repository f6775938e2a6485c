/*
 * Picks the first registered IExceptionMapper that accepts an exception and lets it adjust the
 * problem details. If no mapper matches, the problem is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Forms.Problems
{
    internal sealed class ExceptionMapper
    {
        private readonly List<IExceptionMapper> _handlers;

        public ExceptionMapper(IEnumerable<IExceptionMapper> handlers)
        {
            // The order is reversed, so mappers registered later are tried first and can override
            // earlier ones for the same exception.
            _handlers = Enumerable.Reverse(handlers).ToList();
        }

        public void MapException(HttpContext context, Exception exception, ProblemDetails problem)
        {
            foreach (var handler in _handlers)
            {
                if (handler.TryMapException(context, exception, problem))
                {
                    return;
                }
            }
        }
    }
}
