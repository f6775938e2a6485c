/*
 * Exposes a host options instance under its own wrapper type. Value is read through the wrapped
 * IOptions on every access.
 */
using Microsoft.Extensions.Options;

namespace Dalnonix.Cms.Forms.IsolatedApi
{
    internal sealed class HostApplicationOptions<TOptions>(IOptions<TOptions> options)
        where TOptions : class
    {
        private readonly IOptions<TOptions> _options = options;

        public TOptions Value => _options.Value;
    }
}
