/*
 * Keeps a growing sequence of BOM definitions; the two type parameters are never used here.
 * AddDefinition replaces the sequence with an appended one, so BOMDefinitions yields every
 * definition added so far.
 */
using ValmeLia.UIApp.Abstractions;
using System.Collections.Generic;
using System.Linq;

namespace ValmeLia.UIApp.Models.Configurations
{
    public class BOMConfiguration<TEnumId, TEnumSharedParameters> : IBOMConfiguration<TEnumId, TEnumSharedParameters>
    {
        public IEnumerable<BOMDefinition> BOMDefinitions
        {
            get
            {
                return _bomDefinitions;
            }
        }

        private IEnumerable<BOMDefinition> _bomDefinitions = new List<BOMDefinition>();

        public void AddDefinition(BOMDefinition definition)
        {
            _bomDefinitions = _bomDefinitions.Append(definition);
        }
    }
}
