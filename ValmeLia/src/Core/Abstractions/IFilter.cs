/*
 * Declares a filter that takes items and a specification and returns a sequence.
 */
using System.Collections.Generic;

namespace ValmeLia.Core.Abstractions
{
    public interface IFilter<T>
    {
        IEnumerable<T> Filter(IEnumerable<T> items, ISpecification<T> specification);
    }
}
