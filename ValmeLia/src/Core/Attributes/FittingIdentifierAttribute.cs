/*
 * Attribute carrying one fitting identifier string, which EnumExtensions.GetFittingIdentifier
 * reads from enum fields such as FittingType's.
 */
using System;

namespace ValmeLia.Core.Attributes
{
    public class FittingIdentifierAttribute : Attribute
    {
        public string FittingIdentifier { get; }
        public FittingIdentifierAttribute(string fittingIdentifier)
        {
            FittingIdentifier = fittingIdentifier;
        }
    }
}
