/*
 * Holds a parameter name string that EnumExtensions.GetParameterName reads from a marked enum
 * field.
 */
using System;

namespace ValmeLia.Core.Attributes
{
    public class ParameterNameAttribute : Attribute
    {
        public string ParameterName { get; }
        public ParameterNameAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }
    }
}
