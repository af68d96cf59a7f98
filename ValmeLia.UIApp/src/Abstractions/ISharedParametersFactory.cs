/*
 * Exposes shared parameters keyed by an enum type of ETIM classes: all parameters, invalid ones,
 * plain and ETIM groups, and lookups by class.
 */
using ValmeLia.UIApp.Models.SharedParameters;
using System;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface ISharedParametersFactory<TClass> where TClass : Enum
    {
        ICollection<SharedParameterETIMGroup<TClass>> EtimGroups { get; }
        ICollection<SharedParameterGroup> Groups { get; }
        ICollection<SharedParameter<TClass>> InvalidParameters { get; }
        ICollection<SharedParameter<TClass>> Parameters { get; }
        SharedParameterETIMGroup<TClass> GetETIMGroup(TClass etimClass);
        /// <summary>
        /// Lookups take a group name that defaults to "EN"; the overloads return either the shared
        /// parameter definition or the matching Revit parameter on an element or family symbol.
        /// </summary>
        SharedParameter<TClass> GetParameter(TClass etimClass, string group = "EN");
        Autodesk.Revit.DB.Parameter GetParameter(TClass etimClass, Autodesk.Revit.DB.Element element, string group = "EN");
        Autodesk.Revit.DB.Parameter GetParameter(TClass etimClass, Autodesk.Revit.DB.FamilySymbol symbol, string group = "EN");
    }
}
