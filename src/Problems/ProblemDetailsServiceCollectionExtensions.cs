/*
 * Registers exception mapping for problem replies. It adds the single ExceptionMapper, the four
 * built-in mappers and ProblemDetailsFactoryDecorator over the ProblemDetailsFactory service.
 */
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using Dalnonix.Cms.Forms.DependencyInjection;
using Dalnonix.Cms.Forms.Problems.ExceptionMappers;

namespace Dalnonix.Cms.Forms.Problems
{
    internal static class ProblemDetailsServiceCollectionExtensions
    {
        internal static IServiceCollection AddProblemDetailsExceptionMappers(this IServiceCollection services)
        {
            services.TryAddSingleton<ExceptionMapper>();
            // The registration order matters: ExceptionMapper reverses it, so
            // InvalidSubmitOperationExceptionMapper is tried first and
            // ResourceNotFoundExceptionMapper last.
            services.AddExceptionMapper<ResourceNotFoundExceptionMapper>()
                .AddExceptionMapper<AccessDeniedExceptionMapper>()
                .AddExceptionMapper<NotSupportedExceptionMapper>()
                .AddExceptionMapper<InvalidSubmitOperationExceptionMapper>();

            return services.Decorate<ProblemDetailsFactory, ProblemDetailsFactoryDecorator>();
        }

        public static IServiceCollection AddExceptionMapper<THandler>(this IServiceCollection services)
            where THandler : class, IExceptionMapper
        {
            // TryAddEnumerable skips a mapper type that is already registered, so calling this
            // twice with the same type registers it once.
            services.TryAddEnumerable(ServiceDescriptor.Singleton<IExceptionMapper, THandler>());
            return services;
        }
    }
}
