/*
 * Resolves each service from the API scope first and falls back to the host provider when the API
 * scope returns null; both providers are required and non-null.
 */
namespace Dalnonix.Cms.Forms.IsolatedApi;

internal sealed class IsolatedApiServiceProvider : IServiceProvider
{
    private readonly IServiceProvider _apiServices;
    private readonly IServiceProvider _hostServices;

    public IsolatedApiServiceProvider( // workaround for https://github.com/dotnet/runtime/issues/36040
            IServiceProvider apiServices,
            IServiceProvider hostServices)
    {
        _apiServices = apiServices ?? throw new ArgumentNullException(nameof(apiServices));
        _hostServices = hostServices ?? throw new ArgumentNullException(nameof(hostServices));
    }

    /// <inheritdoc />
    public object? GetService(Type serviceType) => _apiServices.GetService(serviceType) ?? _hostServices.GetService(serviceType);
}
