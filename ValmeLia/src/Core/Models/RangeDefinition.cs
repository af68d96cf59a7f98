/*
 * Groups FamilyDefinition objects under a named range path. The list starts empty and grows only
 * through AddFamily, which appends without checking for duplicates.
 */
using System;
using System.Collections.Generic;

namespace ValmeLia.Core.Models
{
    [Serializable]
    public class RangeDefinition
    {
        public string Name { get; private set; }
        public string Path { get; private set; }
        public List<FamilyDefinition> Families { get; private set; } = new();

        public RangeDefinition(string path, string name)
        {
            Path = path;
            Name = name;
        }
        public void AddFamily(FamilyDefinition family)
        {
            Families.Add(family);
        }
    }

}
