/*
 * Describes a family by name, path and range path, and sorts it into a FittingType during
 * construction. The constructor reads the identifier segment from the name first, then picks the
 * first FittingType whose GetFittingIdentifier() text equals it, or Undefined if none does.
 */
using System;
using System.Collections.Generic;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models.Enums;

namespace ValmeLia.Core.Models
{
    [Serializable]
    public class FamilyDefinition
    {
        public string RangePath { get; }
        public List<TypeDefinition> TypeDefinitions { get; set; }
        public FittingType Type { get; }
        public string FamilyName { get; }
        public string Path { get; }
        private string _systemTypeIdentifier { set; get; }
        public FamilyDefinition(string familyName, string path, string rangePath)
        {
            FamilyName = familyName;
            Path = path;
            RangePath = rangePath;
            // Must run before GetSystemType, which reads this field.
            _systemTypeIdentifier = GetSystemTypeIdentifier();
            Type = GetSystemType();
        }


        private FittingType GetSystemType()
        {
            FittingType[] values = (FittingType[])Enum.GetValues(typeof(FittingType));
            foreach (FittingType value in values)
            {
                if(value.GetFittingIdentifier() == _systemTypeIdentifier)
                {
                    return value;
                }
            }
            return FittingType.Undefined;
        }
        private string GetSystemTypeIdentifier()
        {
            // Takes the second underscore-separated segment of the lowercased name, e.g.
            // "Ab_Bend_90" gives "bend". A name without an underscore makes index 1 throw
            // IndexOutOfRangeException.
            return FamilyName.ToLower().Split('_')[1];
        }

    }
}
