using System;
using Onbox.Abstractions.V9;

namespace ValmeLia.UIApp.Services
{
    /// <summary>
    /// Implementation of <see cref="IServiceProvider"/>.
    /// </summary>
    public class ServiceProvider : IServiceProvider
    {
        #region Fields

        private readonly IContainerResolver _container;

        #endregion

        #region Constructor

        /// <summary>
        /// Represents a <see cref="ServiceProvider"/> for resolving services.
        /// </summary>
        /// <param name="container">A <see cref="IContainerResolver"/> instance.</param>
        public ServiceProvider(IContainerResolver container)
        {
            // The container is not null-checked, so a null container only fails on the first
            // GetService call.
            _container = container;
        }

        #endregion

        #region IServiceProvider

        /// <inheritdoc/>
        public object GetService(Type serviceType)
        {
            // Resolution is passed to the container unchanged, so unregistered types behave
            // however Resolve does.
            return _container.Resolve(serviceType);
        }

        #endregion
    }
}
