/*
 * Holds BOMDefinition items, exposed as a sequence and added one at a time through AddDefinition.
 */
using ValmeLia.UIApp.Models;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IBOMConfiguration<TEnumId, TEnumSharedParameters>
    {
        IEnumerable<BOMDefinition> BOMDefinitions { get; }

        void AddDefinition(BOMDefinition definition);
    }
}
