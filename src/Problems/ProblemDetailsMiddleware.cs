/*
 * Turns error status codes and unhandled exceptions from the rest of the pipeline into
 * application/problem+json replies. Invoke runs the next component. A 4xx or 5xx status left on a
 * response that has not started gets a body from ProblemDetailsFactory. A thrown exception is
 * captured and handed to HandleException. There, InvalidModelException becomes a validation
 * problem and any other exception starts as a 500, after which ExceptionMapper may change the
 * status or code. Only replies that end as 500 are logged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;

using Dalnonix.Cms.Forms.Core;

namespace Dalnonix.Cms.Forms.Problems
{
    internal sealed class ProblemDetailsMiddleware
    {
        private const string MediaType = "application/problem+json";
        /// <summary>
        /// Needed to build an ActionContext for the result executor when the request never reached
        /// an MVC action.
        /// </summary>
        private static readonly ActionDescriptor EmptyActionDescriptor = new();
        private static readonly RouteData EmptyRouteData = new();
        private readonly RequestDelegate _next;
        private readonly ProblemDetailsFactory _problemDetailsFactory;
        private readonly ExceptionMapper _exceptionMapper;
        private readonly IActionResultExecutor<ObjectResult> _executor;
        private readonly ILogger<ProblemDetailsMiddleware> _logger;

        public ProblemDetailsMiddleware(RequestDelegate next,
                                        ProblemDetailsFactory problemDetailsFactory,
                                        ExceptionMapper exceptionMapper,
                                        IActionResultExecutor<ObjectResult> executor,
                                        ILogger<ProblemDetailsMiddleware> logger)
        {
            _next = next;
            _problemDetailsFactory = problemDetailsFactory;
            _exceptionMapper = exceptionMapper;
            _executor = executor;
            _logger = logger;
        }

        [SuppressMessage("Reliability", "CA2016:Forward the 'CancellationToken' parameter to methods", Justification = "Not a valid option for this case.")]
        public async Task Invoke(HttpContext context)
        {
            var exceptionDispatchInfo = default(ExceptionDispatchInfo);
            try
            {
                await _next(context);
                // Checked only after the rest of the pipeline has returned. A 404 left by
                // unmatched routing, for example, gets a problem body here.
                var statusCode = context.Response.StatusCode;

                if (statusCode is >= 400 and < 600)
                {
                    await HandleProblem(context);
                }
            }
            catch (Exception exception)
            {
                // The exception is captured rather than handled inside the catch, so its original
                // stack trace survives if HandleException has to rethrow it. An exception thrown
                // by HandleProblem also lands here.
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
            }

            if (exceptionDispatchInfo is not null)
            {
                await HandleException(context, exceptionDispatchInfo);
            }
        }

        [SuppressMessage("Ignored Error Codes", "CA2016:Forward the 'CancellationToken' parameter to methods", Justification = "Cancellation is unavailable.")]
        private async Task HandleProblem(HttpContext context)
        {
            if (context.Response.HasStarted)
            {
                // Pointless to add new, invalid, content to the response.
                return;
            }
            // When the factory is ProblemDetailsFactoryDecorator, a 400 also gets the
            // "InvalidModel" code.
            var problemDetails = _problemDetailsFactory.CreateProblemDetails(context, context.Response.StatusCode, instance: context.Request.GetEncodedPathAndQuery());
            await WriteProblemDetails(context, problemDetails);
        }

        [SuppressMessage("Ignored Error Codes", "CA2016:Forward the 'CancellationToken' parameter to methods", Justification = "Cancellation is unavailable.")]
        private async Task HandleException(HttpContext context, ExceptionDispatchInfo exceptionDispatchInfo)
        {
            // Headers are already sent, so a problem reply cannot replace them. The exception is
            // rethrown with its original stack trace.
            if (context.Response.HasStarted)
            {
                exceptionDispatchInfo.Throw();
            }

            var exception = exceptionDispatchInfo.SourceException;

            var exceptionHandlerPathAndQuery = context.Request.GetEncodedPathAndQuery();

            var exceptionHandlerFeature = new ExceptionHandlerFeature()
            {
                Path = exceptionHandlerPathAndQuery,
                Error = exception,
            };

            // Publishes the error and the request path as the standard exception-handler features,
            // so later code in this request can read them.
            context.Features.Set<IExceptionHandlerPathFeature>(exceptionHandlerFeature);
            context.Features.Set<IExceptionHandlerFeature>(exceptionHandlerFeature);

            if (exception is InvalidModelException invalidModelException)
            {
                var modelState = new ModelStateDictionary();

                // Keeps every per-field message. For example, Errors {"Email": ["Required",
                // "Invalid"]} adds two model errors under Email.
                foreach (var modelError in invalidModelException.Errors)
                {
                    foreach (var message in modelError.Value)
                    {
                        modelState.AddModelError(modelError.Key, message);
                    }
                }
                // No status is passed, so the factory's validation default applies, and the
                // exception message becomes Detail.
                var validationProblem = _problemDetailsFactory.CreateValidationProblemDetails(context, modelState, detail: invalidModelException.Message, instance: exceptionHandlerPathAndQuery);

                // Mappers still run here, so one registered for InvalidModelException or a base
                // type could change the status or code.
                _exceptionMapper.MapException(context, invalidModelException, validationProblem);

                await WriteProblemDetails(context, validationProblem);
            }
            else
            {
                // Every other exception starts as a 500 with its message as Detail. A
                // ResourceNotFoundException, for example, is then changed to 404 by its mapper.
                var problemDetails = _problemDetailsFactory.CreateProblemDetails(context, statusCode: StatusCodes.Status500InternalServerError, detail: exception.Message, instance: exceptionHandlerPathAndQuery);

                _exceptionMapper.MapException(context, exception, problemDetails);

                // Falls back to the current response status if a mapper set Status to null.
                var statusCode = problemDetails.Status ?? context.Response.StatusCode;

                // Only exceptions that no mapper reclassified are logged, so expected 4xx outcomes
                // stay out of the error log.
                if (statusCode is StatusCodes.Status500InternalServerError)
                {
                    _logger.InternalServerError(problemDetails.Detail!, exception);
                }

                await WriteProblemDetails(context, problemDetails);
            }
        }

        [SuppressMessage("Style", "CA2016:Forward the 'CancellationToken' parameter to methods", Justification = "Not available to this middleware.")]
        private async Task WriteProblemDetails(HttpContext context, ProblemDetails problemDetails)
        {
            // Requests that bypass routing have no route data, so the shared empty instance is
            // used instead.
            var routeData = context.GetRouteData() ?? EmptyRouteData;
            var actionContext = new ActionContext(context, routeData, EmptyActionDescriptor);
            var result = new ObjectResult(problemDetails)
            {
                StatusCode = problemDetails.Status ?? context.Response.StatusCode
            };
            // Limits content negotiation to the problem media type.
            result.ContentTypes.Add(MediaType);

            await _executor.ExecuteAsync(actionContext, result);
            // Completes the response, so nothing later in the pipeline can append to the problem
            // body.
            await context.Response.CompleteAsync();
        }
    }

    internal static partial class ProblemDetailsMiddlewareLoggerExtensions
    {
        /// <summary>
        /// Source-generated logging method. SkipEnabledCheck leaves out the IsEnabled test, and the
        /// exception is attached to the log entry.
        /// </summary>
        [LoggerMessage(
            EventName = "InternalServerError",
            Level = LogLevel.Error,
            Message = "API call returned 500 Internal Server Error: {Detail}",
            SkipEnabledCheck = true)]
        public static partial void InternalServerError(this ILogger<ProblemDetailsMiddleware> logger, string detail, Exception exception);
    }
}
