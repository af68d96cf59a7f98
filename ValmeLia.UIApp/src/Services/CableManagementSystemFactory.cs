/*
 * Creates, looks up and inspects cable tray systems in a Revit document, where each system is a
 * duplicated CableTrayType whose fitting types are tied to family symbols. Three JSON stores hold
 * the data that links them: a project-level list of registered system ids, per-system data (range
 * name, type definition, and a map from fitting symbol UniqueId to fitting kind), and per-fitting
 * data that points back to its system. CreateSystem writes all three stores, while the lookup
 * methods (GetElementData, GetSystemFitting, GetElementCableTrayType) read them back to map
 * elements to systems. PlaceFitting listens to DocumentChanged during an interactive placement and
 * collects the new instances for validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ValmeLia.Core.DataManager.Data.Models;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Configurations;
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.DB.Abstractions;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Options;
using Nice3point.Revit.Toolkit.Utils;
using Onbox.Revit.V9.ExtensibleStorage;
using Onbox.Revit.V9.ExtensibleStorage.Exceptions;
using Revit.Async.Extensions;
using ArgumentException = System.ArgumentException;
using Document = Autodesk.Revit.DB.Document;
using Group = Autodesk.Revit.DB.Group;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Level = Autodesk.Revit.DB.Level;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;

namespace ValmeLia.UIApp.Services;

public class CableManagementSystemFactory(
  IRunSettingsDataProviderService dataProviderService,
  IValidationService validationService,
  ICollectorService collectorService,
  ISharedParametersFactory<HGSharedParameterETIMClass> sharedParametersFactory,
  IRevitJsonStorage<BrarorenProjectExtensions> storeDoc,
  IRevitJsonStorage<ValmeLiaSystemDataExtensions> storeCM,
  IRevitJsonStorage<ValmeLiaFittingDataExtensions> storeFitting)
: ICableManagementSystemFactory
{
  /// <summary>
  /// Ids of top-level family instances added while PlaceFitting's prompt runs; OnDocumentChanged
  /// fills it and PlaceFitting clears it at the start of each call.
  /// </summary>
  private readonly List<ElementId> _newElementIds = new();

  /// <summary>
  /// Maps each fitting kind to the built-in parameter on a CableTrayType that holds that fitting's
  /// default type. Straight and Undefined have no entry, so CableManagementSystemFittingsModify
  /// does nothing for them.
  /// </summary>
  private readonly
    Dictionary<FittingType, BuiltInParameter> _parametersMap =
      new()
      {
        { FittingType.HorizontalBend, BuiltInParameter.RBS_CABLETRAY_ELBOW_HORIZONTAL_TYPE },
        { FittingType.InsideVerticalBend, BuiltInParameter.RBS_CABLETRAY_ELBOW_VERTICAL_UP_INSIDE_TYPE },
        { FittingType.OutsideVerticalBend, BuiltInParameter.RBS_CABLETRAY_ELBOW_VERTICAL_UP_OUTSIDE_TYPE },
        { FittingType.Tee, BuiltInParameter.RBS_CABLETRAY_TEE_TYPE },
        { FittingType.Union, BuiltInParameter.RBS_CABLETRAY_CROSS_TYPE },
        { FittingType.Transition, BuiltInParameter.RBS_CABLETRAY_REDUCER_TYPE }
      };

  /// <summary>
  /// Returns an existing system with the same generated name unchanged and with an empty report.
  /// Otherwise it duplicates a same-range system and its fitting symbols, or, if there is none,
  /// duplicates the first tray type with fittings and loads the range's families. It then records
  /// the new system in all three stores.
  /// </summary>
  public CableTrayType CreateSystem(Document doc, TypeDefinition definition, out FamiliesLoadReport report)
  {
    report = new FamiliesLoadReport();
    var existingSystem = GetCMTypeFromDefinition(doc, definition);
    if (existingSystem != null) return existingSystem;
    var systemsSameRangeExisting = GetSystemsSameRange(doc, definition);
    var ctTypeBrarorenExisting = systemsSameRangeExisting?.FirstOrDefault();
    var range = dataProviderService.TypeGetRange(definition);
    CableTrayType newType;
    if (ctTypeBrarorenExisting is not null)
    {
      newType = DuplicateCableTrayType(ctTypeBrarorenExisting, definition);
      // Copies the existing system's fitting symbols under the new name instead of loading the
      // families again.
      report = ReforgeSystem(range, ctTypeBrarorenExisting, newType, definition);
    }
    else
    {
      // First() throws when the document has no cable tray type with fittings.
      var cableTrayType = collectorService.CollectCableTrayTypesWithFittings(doc).First();
      newType = DuplicateCableTrayType(cableTrayType, definition);
      report = LoadFamilies(doc, newType, range, definition);
    }

    // Registers the new type's UniqueId in the project list that GetSystemsSameRange filters by.
    var dataProj = storeDoc.Load(doc.ProjectInformation) ?? new BrarorenProjectExtensions();
    dataProj.AddSystem(newType.UniqueId);
    storeDoc.Save(doc.ProjectInformation, dataProj);

    var dataCM = new ValmeLiaSystemDataExtensions
    {
      RangeName = range.Name,
      TypeDefinition = definition,
      Version = "1.0.0"
    };
    foreach (var symbol in report.FittingsDefinitions)
    {
      // The per-system Families map links each fitting symbol's UniqueId to its fitting kind
      // description; GetSystemFitting and the fitting lookups search this map.
      dataCM.Families.Add(symbol.Key.UniqueId, symbol.Value.Type.GetDescription());

      var e = doc.GetElement(symbol.Key.UniqueId);
      var dataFu = new ValmeLiaFittingDataExtensions
      {
        SystemId = newType.UniqueId,
        Version = "1.0.0"
      };
      // Each fitting symbol gets data that points back to the system it was created for.
      storeFitting.Save(e, dataFu);
    }

    storeCM.Save(newType, dataCM);
    return newType;
  }

  /// <summary>
  /// Fills only the SelectionData fields the config asks for. A cable tray is resolved through its
  /// type, while a fitting is resolved by finding the system whose stored Families contain the
  /// fitting's type UniqueId.
  /// </summary>
  public SelectionData GetElementData(Element element, SelectionDataConfiguration config)
  {
    var selectionData = new SelectionData();

    if (!validationService.IsElementValidPartOfSystem(element))
      throw new ArgumentException("Element is not a valid part of the Braroren cable management system.");

    var doc = element.Document;
    if (storeDoc.Load(doc.ProjectInformation) is not { } dataProj)
      throw new ArgumentException("No valid CableTrayTypes data found in project.");

    var brarorenSystems = collectorService.CollectBrarorenCableTrayTypes(doc).ToList();
    if (!brarorenSystems.Any()) throw new ArgumentException("No valid CableTrayTypes found in project.");


    if (element.Category.Id.AreEquals(BuiltInCategory.OST_CableTray))
    {
      if (config.GetCableTrayType)
        selectionData.CableTrayType = GetCableTrayType(element, doc);
      if (config.GetDefinition)
      {
        // The definition lives in the tray type's stored data, so the type is fetched here even
        // when GetCableTrayType is off.
        selectionData.CableTrayType ??= GetCableTrayType(element, doc);
        var data = storeCM.Load(selectionData.CableTrayType);
        selectionData.Definition = data?.TypeDefinition;
      }

      if (config.GetLevel)
      {
        var mep = element as MEPCurve;
        selectionData.Level = mep!.ReferenceLevel;
      }

      // The offset uses the Level set in the GetLevel step above; it has no level of its own.
      if (config.GetLevelZOffset) selectionData.LevelZOffset = CalculateLevelOffset(element, selectionData.Level);
    }
    else if (element.Category.Id.AreEquals(BuiltInCategory.OST_CableTrayFitting))
    {
      var typeOwner = doc.GetElement(element.GetTypeId());

      foreach (var systemExisting in brarorenSystems)
      {
        var dataCM = storeCM.Load(systemExisting);
        if (dataCM is null || !dataCM.Families.Keys.Contains(typeOwner.UniqueId)) continue;

        if (config.GetDefinition)
          selectionData.Definition = dataCM.TypeDefinition;
        if (config.GetCableTrayType)
          selectionData.CableTrayType = systemExisting;
        if (config.GetLevel) selectionData.Level = doc.GetElement(element.LevelId) as Level;
        // The loop ends at the first matching system whether or not the offset is requested.
        if (!config.GetLevelZOffset) break;
        selectionData.LevelZOffset = CalculateLevelOffset(element, selectionData.Level);

        break;
      }
    }

    return selectionData;
  }

  private static CableTrayType? GetCableTrayType(Element element, Document doc) =>
    doc.GetElement(element.GetTypeId()) as CableTrayType;

  /// <summary>
  /// Measures the height of a connector above the level. For example, a connector origin at Z =
  /// 12.5 and a level ProjectElevation of 10 give 2.5, in Revit internal feet. Open connectors are
  /// preferred, and all connectors are used when none are open.
  /// </summary>
  private double CalculateLevelOffset(Element element, Level? level)
  {
    var connectors = element.GetConnectors(ConnectorsType.Open)?.ToList();
    if (connectors is null || !connectors.Any()) connectors = element.GetConnectors(ConnectorsType.All).ToList();

    Connector? conn = null;
    if (connectors.Count == 1)
    {
      conn = connectors.First();
    }
    else if (connectors.Count > 1)
    {
      if (element.Location is LocationCurve { } locCurve)
      {
        var pickedPoint = locCurve.GetCurveSelectionPoint();
        // On a curve with several connectors, the one closest to the curve's selection point is
        // used, or the first one if there is no such point.
        conn = pickedPoint is null ? connectors.FirstOrDefault() : connectors.GetClosest(pickedPoint);
      }
      else if (element.Location is LocationPoint)
      {
        conn = connectors.FirstOrDefault();
      }
    }

    return conn!.Origin.Z - level!.ProjectElevation;
  }

  /// <summary>
  /// Builds the fittings of a new system from an existing system in the same range. Each stored
  /// fitting symbol is duplicated under the new name, tagged with parameters, and assigned to the
  /// new tray type's matching fitting parameter. It throws if a stored symbol no longer exists in
  /// the document.
  /// </summary>
  private FamiliesLoadReport ReforgeSystem(
    RangeDefinition range,
    CableTrayType ctTypeBrarorenExisting,
    CableTrayType newType,
    TypeDefinition definition)
  {
    var report = new FamiliesLoadReport();
    var dataCM = storeCM.Load(ctTypeBrarorenExisting);
    foreach (var guid in dataCM.Families.Keys)
    {
      var fittingType = dataCM.Families[guid];
      if (ctTypeBrarorenExisting.Document.GetElement(guid) is not FamilySymbol oldSymbol)
        throw new InvalidDataException(
          $"System: {ctTypeBrarorenExisting.Name}.\nMissing fitting Family with guid: {guid}, type: {fittingType}");

      // The family definition is matched by comparing the range family's kind description with the
      // stored value.
      var family = range.Families.FirstOrDefault(f => f.Type.GetDescription() == fittingType);
      var newSymbol = DuplicateFamilySymbol(newType.Document, definition, oldSymbol);
      SetFittingParameters(family, definition, newSymbol);
      CableManagementSystemFittingsModify<bool>(param => param.Set(newSymbol.Id), family, newType);
      report.FittingsDefinitions.Add(newSymbol, family);
    }

    return report;
  }

  /// <summary>
  /// Picks a type name that is free in the symbol's family. If "T" is taken, it tries "T 1", then
  /// "T 2", and so on, before duplicating.
  /// </summary>
  private FamilySymbol? DuplicateFamilySymbol(Document doc, TypeDefinition definition, FamilySymbol symbol)
  {
    var symbols = symbol.Family.GetFamilySymbolIds().Select(id => doc.GetElement(id) as FamilySymbol);
    var typeName = definition.TypeNameGenerated;

    if (symbols.Any(f => f.Name == typeName))
    {
      var counter = 1;
      while (symbols.Any(f => f.Name == typeName))
      {
        typeName = $"{definition.TypeNameGenerated} {counter}";
        counter++;
      }
    }

    return symbol.Duplicate(typeName) as FamilySymbol;
  }

  private FamiliesLoadReport LoadFamilies(
    Document doc,
    CableTrayType cableTrayType,
    RangeDefinition range,
    TypeDefinition type)
  {
    // A null tray type, document or range yields an empty report without loading anything.
    var report = new FamiliesLoadReport();
    if (cableTrayType is null || doc is null || range is null) return report;

    foreach (var family in range.Families)
    {
      // Families that fail to load are left out of the report.
      if (LoadFamilySymbolAndAssignParameters(doc, family, type, cableTrayType, ref report) is { } symbol)
      {
        SetFittingParameters(family, type, symbol);
        report.FittingsDefinitions.Add(symbol, family);
      }
    }

    return report;
  }

  private void SetFittingParameters(FamilyDefinition family, TypeDefinition type, FamilySymbol symbol)
  {
    // Transition fittings receive none of the shared parameters.
    if (family.Type == FittingType.Transition) return;
    SetFittingShortCodeParameter(type, symbol);
    SetFittingSelectedCountryParameter(type, symbol);
    SetFittingMaterialParameters(type, symbol);
  }

  private void SetFittingMaterialParameters(TypeDefinition type, FamilySymbol symbol) =>
    sharedParametersFactory.GetParameter(
        HGSharedParameterETIMClass.MaterialId,
        symbol,
        "EN")?
      .Set(type.MaterialId);

  private void SetFittingShortCodeParameter(TypeDefinition type, FamilySymbol symbol) =>
    sharedParametersFactory.GetParameter(
        HGSharedParameterETIMClass.ShortCode,
        symbol,
        "EN")?
      .Set(type.ShortCode);

  private void SetFittingSelectedCountryParameter(TypeDefinition type, FamilySymbol symbol) =>
    sharedParametersFactory.GetParameter(
        HGSharedParameterETIMClass.SelectedCountry,
        symbol,
        "EN")?
      .Set(type.SelectedCountry.Code);

  /// <summary>
  /// Handles the loading of the specified family into the given Document and assigns parameters to the fitting
  /// <br></br>The returned <see cref="FamilySymbol"/> corresponds to the first FamilySymbol in the family document
  /// </summary>
  /// <param name="doc">Revit project Document to load the family into</param>
  /// <param name="familyDef">The fitting definition object, with specific information about the family</param>
  /// <param name="typeDef">The user-input system Type name.</param>
  /// <param name="ctType">The <see cref="CableTrayType"/> that the fitting will connect to</param>
  /// <param name="report">An instance of the <see cref="FamiliesLoadReport"/> class </param>
  private FamilySymbol LoadFamilySymbolAndAssignParameters(
    Document doc,
    FamilyDefinition familyDef,
    TypeDefinition typeDef,
    CableTrayType ctType,
    ref FamiliesLoadReport report)
  {
    // Loads a fitting family so that exactly one of its symbols remains, named with the generated
    // type name, and sets it as the tray type's default for that fitting kind. Returns null when
    // loading fails.
    var symbol = (FamilySymbol?)null;
    // Before loading, any same-named family already in the document is renamed so the new family
    // can keep its own name.
    HandleDuplicates(doc, familyDef, typeDef, ref report);

    var isLoaded = false;
    if (familyDef.Type == FittingType.Straight)
    {
      // Straight families load only the symbol named after the user's type name, which is then
      // renamed to the generated name.
      isLoaded =
        doc.LoadFamilySymbol(familyDef.Path, typeDef.TypeName, new FamilyLoadOptions(true), out symbol);
      if (isLoaded)
        symbol!.Name = typeDef.TypeNameGenerated;
    }
    else
    {
      isLoaded = doc.LoadFamily(familyDef.Path, new FamilyLoadOptions(true), out var family);
      if (isLoaded)
      {
        if (family.GetFamilySymbolIds().Count > 1)
          family.GetFamilySymbolIds().Skip(1).ToList().ForEach(id => doc.Delete(id));

        var symbolId = family.GetFamilySymbolIds().FirstOrDefault();
        symbol = doc.GetElement(symbolId) as FamilySymbol;
        symbol!.Name = typeDef.TypeNameGenerated;
      }
    }

    if (isLoaded == false) return null;

    // For Straight this sets nothing, because it has no entry in _parametersMap.
    CableManagementSystemFittingsModify<bool>(param => param.Set(symbol!.Id), familyDef, ctType);
    return symbol;
  }

  /// <summary>
  /// Compares names without case. If a fitting family with the definition's name exists, the
  /// existing family is renamed to the first free name "Name 1", "Name 2", and so on, and the old
  /// and new names are recorded in the report.
  /// </summary>
  private void HandleDuplicates(Document doc, FamilyDefinition familyDef, TypeDefinition typeDef, ref FamiliesLoadReport report)
  {
    var symbols = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_CableTrayFitting)
      .OfClass(typeof(FamilySymbol))
      .Cast<FamilySymbol>();
    var existingFamily = symbols.FirstOrDefault(f => f.FamilyName.ToLower() == familyDef.FamilyName.ToLower());
    if (existingFamily is null) return;

    var newFamilyName = familyDef.FamilyName;
    var counter = 1;

    while (symbols.Select(f => f.FamilyName.ToLower()).Contains(newFamilyName.ToLower()))
    {
      newFamilyName = $"{familyDef.FamilyName} {counter}";
      counter++;
    }

    if ((existingFamily.Family.Name = newFamilyName) == newFamilyName)
      report.RenamedFamilies.Add(new(familyDef.FamilyName, newFamilyName));
  }

  /// <summary>
  /// Museful for reading and writing parameter values for the fitting in <see cref="CableTrayType"/>
  /// </summary>
  /// <typeparam name="T">Type of the requested operation</typeparam>
  /// <param name="func">Operations associated with the CableTray fitting Parameters</param>
  /// <param name="familyDef">The fitting definition object, with specific information about the family</param>
  /// <param name="ctType">The <see cref="CableTrayType"/> that the fitting will connect to</param>
  private T? CableManagementSystemFittingsModify<T>(
    Func<Parameter, object> func,
    FamilyDefinition familyDef,
    CableTrayType ctType)
  {
    // Runs func on the tray type's parameter for the fitting kind and casts the result to T. It
    // returns default when the kind is not mapped or the type lacks that parameter.
    if (func is null) throw new ArgumentNullException("func can't be null");
    if (_parametersMap.TryGetValue(familyDef.Type, out var builtinParameter))
      if (ctType.get_Parameter(builtinParameter) is { } param)
        return (T?)func(param);
    return default;
  }

  public void DeleteSystem(Document doc, TypeDefinition type) { }

  /// <summary>
  /// A system matches when it shares the definition's range, its stored generated type name equals
  /// the definition's, and the validation service accepts it. Returns null when none match.
  /// </summary>
  public CableTrayType GetCMTypeFromDefinition(Document doc, TypeDefinition definition)
  {
    if (doc is null) throw new ArgumentNullException(nameof(doc));
    if (definition is null) throw new ArgumentNullException(nameof(definition));
    var systems = GetSystemsSameRange(doc, definition);
    if (!systems.Any()) return null;
    foreach (var system in systems)
    {
      var cableTrayData = storeCM.Load(system);
      if (cableTrayData!.TypeDefinition.TypeNameGenerated == definition.TypeNameGenerated &&
          validationService.IsCableTrayTypeValidValmeLia(system))
        return system;
    }

    return null;
  }

  /// <summary>
  /// Finds the stored symbol UniqueId whose kind description matches the fitting type. When no
  /// entry matches, FirstOrDefault gives a default pair with a null key, so the method returns
  /// null.
  /// </summary>
  public FamilySymbol GetSystemFitting(CableTrayType cableTrayType, FittingType type)
  {
    if (cableTrayType is null) throw new ArgumentNullException(nameof(cableTrayType));
    if (!validationService.IsCableTrayTypeValidValmeLia(cableTrayType))
      throw new ArgumentException("Invalid ValmeLia system.", nameof(cableTrayType));
    if (type == FittingType.Undefined)
      throw new ArgumentException($"Provided {type.GetType()} can't be Undefined");

    string? fittingFamilyId = storeCM.Load(cableTrayType).Families.FirstOrDefault(f => f.Value == type.GetDescription()).Key;
    return fittingFamilyId is null ? null : cableTrayType.Document.GetElement(fittingFamilyId).Cast<FamilySymbol>();
  }

  /// <summary>
  /// Yields one pair per FittingType value other than Undefined, lazily. The symbol is null for
  /// kinds the system has no stored fitting for.
  /// </summary>
  public IEnumerable<(FittingType, FamilySymbol)> GetSystemFittings(CableTrayType cableTrayType)
  {
    if (cableTrayType is null) throw new ArgumentNullException(nameof(cableTrayType));
    foreach (FittingType type in Enum.GetValues(typeof(FittingType)).Cast<FittingType>())
    {
      if (type == FittingType.Undefined) continue;
      var symbol = GetSystemFitting(cableTrayType, type);
      yield return (type, symbol);
    }
  }

  /// <summary>
  /// Same resolution as GetElementData but returns only the system. Any element outside the two
  /// cable tray categories, or a fitting that no stored system lists, gives null.
  /// </summary>
  public CableTrayType GetElementCableTrayType(Element element)
  {
    if (!ValidationService.IsValidCategory(element)) return null;
    var doc = element.Document;
    var brarorenSystems = collectorService.CollectBrarorenCableTrayTypes(doc).ToList();
    if (!brarorenSystems.Any()) return null;

    if (element.Category.Id.AreEquals(BuiltInCategory.OST_CableTray))
    {
      var cableTray = doc.GetElement(element.GetTypeId()) as CableTrayType;
      if (!validationService.IsCableTrayTypeValidValmeLia(cableTray))
        return null;
      return cableTray;
    }

    if (element.Category.Id.AreEquals(BuiltInCategory.OST_CableTrayFitting))
    {
      var typeOwner = doc.GetElement(element.GetTypeId());

      foreach (var systemExisting in brarorenSystems)
      {
        var dataCM = storeCM.Load(systemExisting);
        if (dataCM is null || !dataCM.Families.Keys.Contains(typeOwner.UniqueId)) continue;
        return systemExisting;
      }
    }

    return null;
  }

  /// <summary>
  /// Lazy: yields the tray types with fittings that are listed in the project's ValidSystems and
  /// whose stored range name equals the definition's range name. It yields nothing when the project
  /// has no stored data.
  /// </summary>
  private IEnumerable<CableTrayType> GetSystemsSameRange(Document doc, TypeDefinition definition)
  {
    var systems = collectorService.CollectCableTrayTypesWithFittings(doc);
    if (storeDoc.Load(doc.ProjectInformation) is not { } dataProj) yield break;
    var rangeName = dataProviderService.TypeGetRange(definition).Name;
    foreach (var system in systems)
      if (dataProj.ValidSystems.Contains(system.UniqueId) && storeCM.Load(system).RangeName == rangeName)
        yield return system;
  }

  /// <summary>
  /// Duplicates the type under a free name and then resets its parameters. The six fitting-type
  /// parameters are kept only when skipFittingsParameters is true; with the default false they are
  /// purged as well.
  /// </summary>
  private CableTrayType DuplicateCableTrayType(CableTrayType type, TypeDefinition definition,
    bool skipFittingsParameters = false)
  {
    var name = CreateSystemName(type, definition);

    var newType = type.Duplicate(name) as CableTrayType;
    foreach (var parameter in newType.GetOrderedParameters())
      if (!(skipFittingsParameters && StoresSystemFitting(parameter))) PurgeParameter(parameter);
    return newType;
  }

  /// <summary>
  /// Covers the same six built-in parameters that _parametersMap targets.
  /// </summary>
  private bool StoresSystemFitting(Parameter param)
  {
    if (param.Definition is not InternalDefinition inter) return false;
    return inter.BuiltInParameter switch
    {
      BuiltInParameter.RBS_CABLETRAY_ELBOW_VERTICAL_UP_OUTSIDE_TYPE => true,
      BuiltInParameter.RBS_CABLETRAY_ELBOW_VERTICAL_UP_INSIDE_TYPE => true,
      BuiltInParameter.RBS_CABLETRAY_ELBOW_HORIZONTAL_TYPE => true,
      BuiltInParameter.RBS_CABLETRAY_REDUCER_TYPE => true,
      BuiltInParameter.RBS_CABLETRAY_CROSS_TYPE => true,
      BuiltInParameter.RBS_CABLETRAY_TEE_TYPE => true,
      _ => false
    };
  }

  /// <summary>
  /// Unless duplicates are allowed, a numeric suffix is appended to the generated name until it
  /// differs from every existing tray type name with fittings.
  /// </summary>
  private string CreateSystemName(
    CableTrayType type,
    TypeDefinition definition,
    bool allowDuplicates = false)
  {
    var doc = type.Document;

    var names = collectorService.CollectCableTrayTypesWithFittings(doc).Select(s => s.Name);

    var name = definition.TypeNameGenerated;
    if (allowDuplicates is false && names.Contains(name))
    {
      var counter = 1;
      while (names.Contains(name))
      {
        name = $"{name} {counter}";
        counter++;
      }
    }

    return name;
  }

  /// <summary>
  /// Returns the placed instances that connect to no system element of the given definition. The
  /// placement prompt keeps placing until the user cancels, which surfaces as
  /// OperationCanceledException, so the new instances are checked in that handler.
  /// </summary>
  public ICollection<ElementId> PlaceFitting(FamilySymbol symbol, TypeDefinition definition, UIDocument uiDoc)
  {
    var doc = uiDoc.Document;
    var invalidPlacements = new List<ElementId>();
    _newElementIds.Clear();
    // Subscribing before the prompt lets OnDocumentChanged record each instance as it is placed.
    doc.Application.DocumentChanged += OnDocumentChanged;
    try
    {
      uiDoc.PromptForFamilyInstancePlacement(symbol);
    }
    catch (OperationCanceledException)
    {
      if (_newElementIds.Any())
      {
        foreach (var newElementId in _newElementIds)
        {
          var connectors = doc.GetElement(newElementId).GetConnectors(ConnectorsType.All);
          if (!ValidateConnectedElements(connectors, definition))
            invalidPlacements.Add(newElementId);
        }
      }
    }
    finally
    {
      // Unsubscribing here, whatever the prompt threw, keeps later document changes out of
      // _newElementIds.
      doc.Application.DocumentChanged -= OnDocumentChanged;
    }

    return invalidPlacements;
  }

  /// <summary>
  /// Creates a temporary instance of the symbol at the origin on the level closest to zero, reads
  /// its manufacturer reference, and rolls the transaction back so the instance never stays in the
  /// model. Warnings are suppressed while it exists.
  /// </summary>
  public ReferenceStatus GetFittingStatus(FamilySymbol symbol)
  {
    var status = ReferenceStatus.Undefined;
    TransactionManager.Modify(symbol.Document, settings => settings.Transaction.EnableClearAfterRollback())
      .RollBack((doc, transaction) =>
      {
        var app = doc.Application;
        // An inactive symbol has to be activated before an instance of it can be created.
        if (!symbol.IsActive) symbol.Activate();

        app.SuppressAllWarningsStart();
        try
        {
          var instance = doc.Create.NewFamilyInstance(XYZ.Zero, symbol, doc.GetLevelClosestToZero(), StructuralType.NonStructural);
          var reference = sharedParametersFactory.GetParameter(HGSharedParameterETIMClass.ManufacturerReference, instance, "EN")
            .AsString();
          status = validationService.GetReferenceStatus(reference);
          transaction.RollBack();
        }
        finally
        {
          app.SuppressAllWarningsEnd();
        }
      });

    return status;
  }

  /// <summary>
  /// Turns underscores into spaces and title-cases the description with the en-GB culture. For
  /// example, "NOT_AVAILABLE" becomes "not available" and then "Not Available".
  /// </summary>
  public string FormatFittingStatus(ReferenceStatus status)
  {
    var culture = new CultureInfo("en-GB", false);
    return culture.TextInfo.ToTitleCase(status.GetDescription().Replace('_', ' ').ToLower());
  }

  /// <summary>
  /// Lazy: each id is yielded first and its element is deleted when the caller asks for the next
  /// one, so nothing is deleted unless the result is enumerated. The caller needs an open
  /// transaction for the deletions.
  /// </summary>
  public IEnumerable<ElementId> RemoveInvalidFittings(IEnumerable<ElementId> invalidPlacements, Document doc)
  {
    if (!invalidPlacements.Any()) yield break;
    foreach (var id in invalidPlacements)
    {
      yield return id;
      doc.Delete(id);
    }
  }

  private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
  {
    // Keeps only added family instances that are not nested in another family (SuperComponent is
    // null), skipping ids already recorded.
    var newElementIds = e.GetAddedElementIds().Distinct();
    if (!newElementIds.Any()) return;
    var document = e.GetDocument();

    foreach (var newElementId in newElementIds)
    {
      if (_newElementIds.Contains(newElementId))
        continue;
      if (document.GetElement(newElementId) is FamilyInstance
          {
            SuperComponent: null
          })
        _newElementIds.Add(newElementId);
    }
  }

  /// <summary>
  /// Returns true as soon as one connector's first connected element is a valid system part whose
  /// stored definition equals the given definition. Unconnected connectors and invalid elements are
  /// skipped.
  /// </summary>
  private bool ValidateConnectedElements(IEnumerable<Connector> connectors, TypeDefinition definition)
  {
    foreach (var mainConnector in connectors)
    {
      var connector = mainConnector.AllRefs.FirstOrDefault();

      if (connector is null) continue;
      var element = connector.Owner;
      if (element is null) continue;
      // GetElementData throws for elements that are not valid system parts, so this check must
      // come first.
      if (!validationService.IsElementValidPartOfSystem(element)) continue;
      // Only the definition is requested, which avoids the level and offset lookups.
      var config = new SelectionDataConfiguration()
        { GetLevel = false, GetLevelZOffset = false, GetCableTrayType = false };
      if (GetElementData(element, config).Definition?.Equals(definition) == true)
        return true;
    }

    return false;
  }

  private bool PurgeParameter(Parameter parameter)
  {
    // Read-only parameters and parameters without a value are left unchanged. The result is true
    // for every parameter.
    if (parameter.IsReadOnly || !parameter.HasValue) return true;
    if (parameter.IsShared)
    {
      if (parameter.Definition is ExternalDefinition ext)
      {
        // A shared parameter backed by an external definition is cleared only when it hides when
        // it has no value; otherwise it keeps its value.
        if (ext.HideWhenNoValue) parameter.ClearValue();
      }
      else
      {
        ResetParameterValue(parameter);
      }
    }
    else
    {
      ResetParameterValue(parameter);
    }

    return true;
  }

  /// <summary>
  /// Sets string parameters to empty, numeric parameters to zero, and element id parameters to the
  /// invalid id. Any other storage type is left as is.
  /// </summary>
  private void ResetParameterValue(Parameter parameter)
  {
    switch (parameter.StorageType)
    {
      case StorageType.String:
        parameter.Set(string.Empty);
        break;
      case StorageType.Double:
      {
        parameter.Set(0d);
        break;
      }
      case StorageType.ElementId:
      {
        parameter.Set(ElementId.InvalidElementId);
        break;
      }
      case StorageType.Integer:
      {
        parameter.Set(0);
        break;
      }
      default:
        return;
    }
  }
}
