using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using ValmeLia.Core.DataManager.Data.Models;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models;
using Onbox.Revit.V9.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValmeLia.UIApp.Services
{
    /// <summary>
    /// Lists the tray types with fittings that the project's stored settings mark as valid.
    /// </summary>
    public class CollectorService : ICollectorService
    {
        private IRevitJsonStorage<BrarorenProjectExtensions> _storeDoc;

        public CollectorService(IRevitJsonStorage<BrarorenProjectExtensions> storeDoc)
        {
            _storeDoc = storeDoc;
        }

        /// <summary>
        /// Collect all HG cable tray types that are defined as valid for HG Cable Management in the current project
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public IEnumerable<CableTrayType> CollectBrarorenCableTrayTypes(Document doc)
        {
            // The valid-system list is stored on the project information element; if none is
            // stored, or it is empty, no type is approved and an empty list is returned.
            var projData = _storeDoc.Load(doc.ProjectInformation);

            if (projData == null)
            {
                return new List<CableTrayType>();
            }

            if (!projData.ValidSystems.Any())
            {
                return new List<CableTrayType>();
            }

            var cableTrayTypes = CollectCableTrayTypesWithFittings(doc);

            if (!cableTrayTypes.Any())
            {
                return new List<CableTrayType>();
            }

            // Types are matched by UniqueId. The result is lazy and re-runs the collector each
            // time it is enumerated.
            return cableTrayTypes.Where(c => projData.ValidSystems.Contains(c.UniqueId));

        }

        /// <summary>
        /// Method for collecting cable tray type with standard fittings sets 
        /// </summary>
        /// <param name="doc">Instance of the Revit document for which standard fittings are collected.</param>
        /// <returns></returns>
        public IEnumerable<CableTrayType> CollectCableTrayTypesWithFittings(Document doc)
        {
            // OfClass already limits results to CableTrayType, so the cast never yields null here.
            return new FilteredElementCollector(doc)
                .OfClass(typeof(CableTrayType))
                .WhereElementIsElementType()
                .Select(t => t as CableTrayType).Where(t => t.IsWithFitting);
        }
    }
}
