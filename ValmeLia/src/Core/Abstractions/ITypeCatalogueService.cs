/*
 * Declares reading a type catalogue file at a path into newly constructible T objects.
 */
using System.Collections.Generic;

namespace ValmeLia.Core.Abstractions
{
    public interface ITypeCatalogueService
    {
        IEnumerable<T> ReadRevitTypeCatalogueToObjects<T>(string typeCatalogueFilePath) where T : new();
    }
}
