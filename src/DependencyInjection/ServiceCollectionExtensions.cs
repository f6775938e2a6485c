/*
 * Wraps an existing service registration with a decorator and keeps its lifetime. The first
 * descriptor for the service is captured, then replaced by a factory that builds the inner
 * instance from that captured descriptor and hands it to the decorator.
 */
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Dalnonix.Cms.Forms.DependencyInjection;

internal static class ServiceCollectionExtensions
{
    internal static IServiceCollection Decorate<TService, TDecorator>(this IServiceCollection services)
        where TService : class
        where TDecorator : class, TService
    {
        var wrappedDescriptor = services.FirstOrDefault(s => s.ServiceType == typeof(TService))
            ?? throw new InvalidOperationException($"{typeof(TService).Name} is not registered");
        // The factory is built once and takes the inner instance as an explicit argument. The
        // decorator's TService parameter therefore gets the wrapped object instead of resolving
        // TService, which would now return the decorator itself.
        var objectFactory = ActivatorUtilities.CreateFactory(
            typeof(TDecorator), [typeof(TService)]);

        services.Replace(ServiceDescriptor.Describe(typeof(TService),
            sp => (TService)objectFactory(sp, [CreateInstance(sp, wrappedDescriptor)]),
            wrappedDescriptor.Lifetime));

        return services;
    }

    // It's like Decorate but offers you access to the inner instance beeing created
    internal static IServiceCollection Decorate<TService>(this IServiceCollection services,
        Func<IServiceProvider, TService, TService> decoratorFactory) where TService : class
    {
        var wrappedDescriptor = services.FirstOrDefault(s => s.ServiceType == typeof(TService))
            ?? throw new InvalidOperationException($"{typeof(TService).Name} is not registered");

        services.Replace(ServiceDescriptor.Describe(typeof(TService),
            sp => decoratorFactory(sp, (TService)sp.CreateInstance(wrappedDescriptor)),
            wrappedDescriptor.Lifetime));

        return services;
    }

    /// <summary>
    /// Builds an instance the way the descriptor describes: a fixed instance is returned as it is,
    /// a factory is invoked, and otherwise the implementation type is constructed with its
    /// dependencies, since resolving it may return the decorator itself.
    /// </summary>
    internal static object CreateInstance(this IServiceProvider services, ServiceDescriptor descriptor)
    {
        if (descriptor.ImplementationInstance is not null)
        {
            return descriptor.ImplementationInstance;
        }

        if (descriptor.ImplementationFactory is not null)
        {
            return descriptor.ImplementationFactory(services);
        }

        return ActivatorUtilities.CreateInstance(services, descriptor.ImplementationType!);
    }
}
