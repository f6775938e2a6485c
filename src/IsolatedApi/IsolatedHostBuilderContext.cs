/*
 * Carries the main application's service provider to the caller's service-configuration hook.
 */
namespace Dalnonix.Cms.Forms.IsolatedApi;

internal sealed class IsolatedHostBuilderContext
{
    public IsolatedHostBuilderContext(IServiceProvider hostServices)
    {
        HostApplicationServices = hostServices;
    }

    public IServiceProvider HostApplicationServices { get; set; }
}
