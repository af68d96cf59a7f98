using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models.Configurations;
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.UIApp.Services;
using Onbox.Abstractions.V9;
using System.Collections.Generic;

namespace ValmeLia.UIApp.ContainerExtensions
{
    /// <summary>
    /// Provides extension methods for adding traversal tree services to a container.
    /// </summary>
    public static class TraversalTreeExtensions
    {
        /// <summary>
        /// Adds traversal tree services to the specified container.
        /// </summary>
        /// <param name="container">The container to add services to.</param>
        /// <returns>The container with the added services.</returns>
        public static IContainer AddTraversalTree(this IContainer container)
        {
            // Create a new instance of TraversalTreeConfiguration.
            var traversalTreeConfig = new TraversalTreeConfiguration();

            // Set the configuration values for the traversal tree.
            traversalTreeConfig.UnionMaxLength = 0.1;
            // These two angles bound the change-direction range in degrees. The minimum must stay
            // below the maximum.
            traversalTreeConfig.ChangeDirectionMinAngle = 82;
            traversalTreeConfig.ChangeDirectionMaxAngle = 141;
            // Only direction changes and junctions end a section. Other node types don't end one.
            traversalTreeConfig.SectionEndNodes = new List<TreeNodeType> { TreeNodeType.ChangeDirection, TreeNodeType.Junction };

            // Add the traversal tree configuration as a singleton to the container.
            container.AddSingleton<ITraversalTreeConfiguration>(traversalTreeConfig);

            // Add the traversal tree service as a singleton to the container.
            container.AddSingleton<ITraversalTree, TraversalTree>();

            return container;
        }
    }
}
