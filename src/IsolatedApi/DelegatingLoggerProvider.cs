/*
 * A logger provider that forwards every logger request to another ILoggerFactory, so its loggers
 * write through that factory.
 */
using System;

using Microsoft.Extensions.Logging;

namespace Dalnonix.Cms.Forms.IsolatedApi
{
    internal sealed class DelegatingLoggerProvider(ILoggerFactory targetFactory) : ILoggerProvider
    {
        private readonly ILoggerFactory _targetFactory = targetFactory ?? throw new ArgumentNullException(nameof(targetFactory));

        public ILogger CreateLogger(string categoryName)
        {
            return _targetFactory.CreateLogger(categoryName);
        }

        /// <summary>
        /// Does not dispose the target factory, which this provider does not own.
        /// </summary>
        public void Dispose() => GC.SuppressFinalize(this);
    }
}
