/*
 * Attribute holding a URI string that EnumExtensions.GetHelpPageUri reads from enum fields.
 */
using System;

namespace ValmeLia.Core.Attributes
{
    public class HelpPageUriAttribute : Attribute
    {
        public string Uri { get; }
        public HelpPageUriAttribute(string uri)
        {
            Uri = uri;
        }
    }
}
