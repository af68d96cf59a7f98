/*
 * Declares BOM operations for a Revit Document, with both type parameters constrained to Enum: get
 * a BOMDefinition from an id, derive its name, and create it under a given name.
 */
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Models;
using System;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IBOMService<TEnumId, TEnumSharedParameters>
        where TEnumId : Enum
        where TEnumSharedParameters : Enum
    {
        void Create(BOMDefinition bomDefinition, Document doc, string name);

        BOMDefinition NewBOM(Enum id);

        string CreateName(BOMDefinition bomDefinition, Document doc);
    }
}
