using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models.SharedParameters;
using ValmeLia.UIApp.Services;
using Onbox.Abstractions.V9;

namespace ValmeLia.UIApp.ContainerExtensions
{
    /// <summary>
    /// Provides extension methods for adding shared parameters services to a container.
    /// </summary>
    public static class SharedParametersExtensions
    {
        /// <summary>
        /// Adds shared parameters services to the specified container.
        /// </summary>
        /// <param name="container">The container to which the shared parameters services will be added.</param>
        /// <returns>The container with the added shared parameters services.</returns>
        public static IContainer AddSharedParameters(this IContainer container)
        {
            // Create a new instance of SharedParametersConfiguration and add it as a singleton to the container.
            var sharedParameters = new SharedParametersConfiguration("Resources.Data.HG_SharedParameters.txt");
            // It is registered under its concrete type, so consumers resolve
            // SharedParametersConfiguration directly. The resource path must match the resource
            // name of the shared parameter file.
            container.AddSingleton(sharedParameters);

            // Add the SharedParametersFactory as a singleton to the container.
            container.AddSingleton<ISharedParametersFactory<HGSharedParameterETIMClass>, SharedParametersFactory<HGSharedParameterETIMClass>>();

            return container;
        }
    }
}
