/*
 * Decides whether Revit elements and cable tray types belong to the plugin's managed system, using
 * JSON kept in extensible storage. Project-wide data on ProjectInformation holds the UniqueIds of
 * valid tray types. Per-tray-type data holds a Families map keyed by fitting type UniqueId.
 * IsElementValidPartOfSystem first filters by category through IsValidCategory and requires at
 * least one collected tray type. It then checks trays through IsCableTrayTypeValidValmeLia and
 * fittings against each tray type's Families keys. GetReferenceStatus separately maps a reference
 * string onto a status.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using ValmeLia.Core.DataManager.Data.Models;
using ValmeLia.Core.Extensions;
using ValmeLia.UIApp.Models.Enums;
using Nice3point.Revit.Extensions;
using Onbox.Revit.V9.ExtensibleStorage;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;

namespace ValmeLia.UIApp.Services;

public class ValidationService : IValidationService
{
    private readonly ICollectorService _collectorService;
    private readonly IRevitJsonStorage<BrarorenProjectExtensions> _storeDoc;
    private readonly IRevitJsonStorage<ValmeLiaSystemDataExtensions> _storeCM;


    public ValidationService(ICollectorService collectorService, IRevitJsonStorage<BrarorenProjectExtensions> storeDoc, IRevitJsonStorage<ValmeLiaSystemDataExtensions> storeCM)
    {
        _collectorService = collectorService;
        _storeDoc = storeDoc;
        _storeCM = storeCM;
    }

    /// <summary>
    /// Matching ignores case and surrounding whitespace. A string that matches none of the four
    /// descriptions, including an empty one, falls through to Valid. A null reference string throws
    /// on ToLower.
    /// </summary>
    public ReferenceStatus GetReferenceStatus(string marketReference)
    {
        var refToValidate = marketReference.ToLower().Trim();

        if (refToValidate == ReferenceStatus.NotExisting.GetDescription().ToLower().Trim())
            return ReferenceStatus.NotExisting;

        if (refToValidate == ReferenceStatus.NotComapatible.GetDescription().ToLower().Trim())
            return ReferenceStatus.NotComapatible;

        if (refToValidate == ReferenceStatus.CommercialStatusIssues.GetDescription().ToLower().Trim())
            return ReferenceStatus.CommercialStatusIssues;

        if (refToValidate == ReferenceStatus.NoReferenceFound.GetDescription().ToLower().Trim())
            return ReferenceStatus.NoReferenceFound;

        return ReferenceStatus.Valid;
    }

     public bool IsElementValidPartOfSystem(Element element)
    {
        if (element is null)
            throw new ArgumentNullException(nameof(element));

        // Invalid, document-less or non-tray, non-fitting elements are rejected before any
        // collection runs.
        if (!IsValidCategory(element))
            return false;

        var doc = element.Document;

        var brarorenCableTrays = _collectorService.CollectBrarorenCableTrayTypes(doc);

        // If no tray types are collected, no element counts as valid, whatever is stored.
        if (!brarorenCableTrays.Any())
            return false;


        if (element.Category.Id.AreEquals(BuiltInCategory.OST_CableTray))
        {
            // A tray's validity depends only on whether its type's UniqueId is in the
            // project-level ValidSystems list.
            var cableTrayType = doc.GetElement(element.GetTypeId()) as CableTrayType;

            if (IsCableTrayTypeValidValmeLia(cableTrayType))
                return true;

        }
        else if (element.Category.Id.AreEquals(BuiltInCategory.OST_CableTrayFitting))
        {
            var cableTrayFittingType = doc.GetElement(element.GetTypeId());

            foreach (var brarorenCableTray in brarorenCableTrays)
            {
                // Tray types without stored system data load as null and are skipped.
                var valmeLiaSystemData = _storeCM.Load(brarorenCableTray);

                if (valmeLiaSystemData is null)
                    continue;

                // The first tray type whose Families map contains this fitting type's UniqueId
                // makes the fitting valid.
                if (valmeLiaSystemData.Families.Keys.Contains(cableTrayFittingType.UniqueId))
                    return true;
            }
        }

        return false;
    }

    public bool IsCableTrayTypeValidValmeLia(CableTrayType type)
    {
        if (type is null)
            throw new ArgumentNullException(nameof(type));

        var brarorenProjectExtensions = _storeDoc.Load(type.Document.ProjectInformation);

        // Missing project data or an empty ValidSystems list means no type can be valid.
        if (brarorenProjectExtensions is null
            || !brarorenProjectExtensions.ValidSystems.Any())
            return false;

        return brarorenProjectExtensions.ValidSystems
            .Contains(type.UniqueId);
    }

    /// <summary>
    /// Static, so it can be called without an instance.
    /// </summary>
    public static bool IsValidCategory(Element element)
    {
        if (!element.IsValid())
        {
            return false;
        }

        if (element.Document is null)
        {
            return false;
        }

        // Compares against the category Ids resolved from the element's own document. The
        // null-conditional access avoids dereferencing an element with no category.
        return element.Category?.Id == Category.GetCategory(element.Document, BuiltInCategory.OST_CableTray).Id ||
               element.Category?.Id == Category.GetCategory(element.Document, BuiltInCategory.OST_CableTrayFitting).Id;
    }
}
