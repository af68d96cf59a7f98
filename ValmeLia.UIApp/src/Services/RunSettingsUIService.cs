/*
 * Builds and drives a Revit ribbon UI for choosing a run configuration: a Region panel with a logo
 * and a country combo, and a Run configuration panel with label rows, eight property combos and
 * two sets of three buttons that swap visibility. Each control is created through the Revit API
 * and then looked up in the underlying Autodesk.Windows ribbon, where widths, visibility, enabling
 * and change events are set. Calls need this order: construction, InitializeRunSettingsPanelUI and
 * InitializeRegionPanelUI, then InitializeComboBoxes with the full type list, then
 * SubscribeToEvents, because the later steps and the event handlers read fields the earlier steps
 * fill. A selection change adds a filter to the filtering service and repaints every combo from
 * the first type left in the data provider's FilteredTypes, hiding values that no filtered type
 * has. The static RunSettingsEnabled flag records whether the combos are currently editable.
 */
using Autodesk.Revit.UI;
using Autodesk.Windows;
using ValmeLia.Core.Abstractions;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.Core.Utils;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Revit.Commands;
using ValmeLia.UIApp.Revit.Commands.Availability;
using ValmeLia.UIApp.Revit.Commands.RunSettings;
using ValmeLia.UIApp.Utils;
using Nice3point.Revit.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UIFramework;
using RibbonItemSize = Autodesk.Windows.RibbonItemSize;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;
using RibbonItem = Autodesk.Windows.RibbonItem;
using RibbonButton = Autodesk.Windows.RibbonButton;
using ComboBox = Autodesk.Revit.UI.ComboBox;

namespace ValmeLia.UIApp.Services;
public class RunSettingsUIService : IRunSettingsUIService
{
    private readonly UIControlledApplication _uiApp;
    private readonly Assembly _assembly;
    private readonly IUserService _userService;
    private readonly IRunSettingsDataProviderService _dataProviderService;
    private readonly IRunSettingsFilteringService _filteringService;
    private readonly ILocalizationService<LocalizationKey> _localizationService;

    /// <summary>
    /// Revit API combo for the country, created in AddCountriesCombo; its member names hold country
    /// codes and its texts hold country names.
    /// </summary>
    private ComboBox _country;
    private ComboBox _category;
    private ComboBox _range;
    private ComboBox _material;
    private ComboBox _channels;
    private ComboBox _height;
    private ComboBox _width;
    private ComboBox _color;
    private ComboBox _coverSize;
    private ComboBox _definedRuns;
    /// <summary>
    /// Autodesk.Windows view of the country combo; it is kept apart from the run combos because it
    /// has its own handler, CountriesSelectionChanged.
    /// </summary>
    private RvtRibbonCombo _countriesCombo;
    private RvtRibbonCombo _savedRunsCombo;
    /// <summary>
    /// Revit API wrappers for the eight run combos, used by InitializeComboBoxes to add members and
    /// matched there by Name.
    /// </summary>
    private List<ComboBox> _comboBoxes;
    /// <summary>
    /// Autodesk.Windows views of the same eight combos in the same order; refresh, visibility,
    /// enabling and events work on these, matched by their Text.
    /// </summary>
    private List<RvtRibbonCombo> _comboBoxesRvtRibbon;
    private RibbonButton _btnEdit;
    private RibbonButton _btnPickUp;
    private RibbonButton _btnOverwrite;
    private RibbonButton _btnSave;
    private RibbonButton _btnCancel;
    private RibbonButton _btnReset;
    /// <summary>
    /// Row panels holding the combo rows; ToggleComboBoxesEnabled enables or disables every combo
    /// in them, and PolishUI sets their widths.
    /// </summary>
    private RibbonRowPanel _adPanelRunSettingsRow1;
    private RibbonRowPanel _adPanelRunSettingsRow2;
    private RibbonRowPanel _adPanelRunSettingsRow3;

    /// <summary>
    /// True while the run combos are editable. The constructor sets it to true and PolishUI flips
    /// it to false through ToggleComboBoxesEnabled, so after setup the combos start locked.
    /// </summary>
    public static bool RunSettingsEnabled { get; private set; }
    public TypeDefinition InitialConfiguration { get; set; }
    public RunSettingsUIService(
        UIControlledApplication app,
        Assembly assembly,
        IUserService userService,
        IRunSettingsDataProviderService dataProviderService,
        IRunSettingsFilteringService filteringService,
        ILocalizationService<LocalizationKey> localizationService)
    {
        this._uiApp = app;
        _assembly = assembly;
        _userService = userService;
        _dataProviderService = dataProviderService;
        _filteringService = filteringService;
        _localizationService = localizationService;

        // Must start as true so that the single ToggleComboBoxesEnabled call in PolishUI leaves
        // the panel locked, with the flag false.
        RunSettingsEnabled = true;
    }
    public void InitializeRunSettingsPanelUI()
    {
        // Panel layout is built in three pairs, a row of labels stacked above a row of combos,
        // followed by the Edit group and the Cancel/Reset/Save group of buttons.
        var panel = _uiApp.CreateRibbonPanel("ValmeLia", "Run configuration");

        var adPanel = UIUtils.GetAdWinRibbonPanel("ValmeLia", panel);

        var categoriesData = new ComboBoxData(RunSettingsProperty.Category.GetDescription());
        var rangesData = new ComboBoxData(RunSettingsProperty.Range.GetDescription());
        var materialsData = new ComboBoxData(RunSettingsProperty.Material.GetDescription());
        var channelsNumberData = new ComboBoxData(RunSettingsProperty.Channels.GetDescription());
        var heightsData = new ComboBoxData(RunSettingsProperty.Height.GetDescription());
        var widthData = new ComboBoxData(RunSettingsProperty.Width.GetDescription());
        var colorData = new ComboBoxData(RunSettingsProperty.Color.GetDescription());
        var coverData = new ComboBoxData(RunSettingsProperty.CoverSize.GetDescription());
        // This data is never added to the panel, so the lookup of _savedRunsCombo below uses only
        // its name.
        var savedRunsData = new ComboBoxData("comboBoxSavedRuns");

        CreateLabelsRow(panel: panel, adPanel: adPanel, firstLabel: "Category", secondLabel: "Range", thirdLabel: "Material", rowWidth: 65);

        var categoryRangeMaterial = panel.AddStackedItems(categoriesData, rangesData, materialsData).Select(c => c as ComboBox).ToList();

        CreateLabelsRow(panel: panel, adPanel: adPanel, firstLabel: "Channels", secondLabel: "Height", thirdLabel: "Width", rowWidth: 65);

        var numberChannelsHeightWidth = panel.AddStackedItems(channelsNumberData, heightsData, widthData).Select(c => c as ComboBox).ToList();

        // The third label slot is a placeholder: CreateLabelsRow hides the text of any label
        // containing "fake", because this combo row holds only two combos and the stack needs
        // three items.
        CreateLabelsRow(panel: panel, adPanel: adPanel, firstLabel: "Color", secondLabel: "Cover", thirdLabel: "Fake Label 1", rowWidth: 65);

        var colorCover = panel.AddStackedItems(colorData, coverData).Select(c => c as ComboBox).ToList();

        // Both button groups are added to the panel here, but the Autodesk.Windows buttons they
        // produce are only looked up later, in PolishUI.
        InitializeEditRunSplitPanel(panel, out var btnEditRunSettingsSplitData, out var btnPickUpData, out var btnOverwriteData);
        InitializeEditingRunSplitPanel(panel, out var btnCancelRunSettingsSplitData, out var btnResetRunSettingsSplitData, out var btnAcceptRunSettingsSplitData);

        // AddStackedItems returns its items in the order the data was passed, so these indexes
        // follow the argument order above.
        _category = categoryRangeMaterial[0];
        _range = categoryRangeMaterial[1];
        _material = categoryRangeMaterial[2];
        _channels = numberChannelsHeightWidth[0];
        _height = numberChannelsHeightWidth[1];
        _width = numberChannelsHeightWidth[2];
        _color = colorCover[0];
        _coverSize = colorCover[1];

        // ItemText becomes the Autodesk.Windows combo Text, and RunSettingsRefreshComboBox and
        // RunSettingsSelectionChanged find the combo's property by comparing that Text with the
        // enum description.
        _category.ItemText = RunSettingsProperty.Category.GetDescription();
        _range.ItemText = RunSettingsProperty.Range.GetDescription();
        _material.ItemText = RunSettingsProperty.Material.GetDescription();
        _channels.ItemText = RunSettingsProperty.Channels.GetDescription();
        _height.ItemText = RunSettingsProperty.Height.GetDescription();
        _width.ItemText = RunSettingsProperty.Width.GetDescription();
        _color.ItemText = RunSettingsProperty.Color.GetDescription();
        _coverSize.ItemText = RunSettingsProperty.CoverSize.GetDescription();

        // These three row panels are treated as the three combo rows; the label rows between them
        // are left untouched by toggling and resizing.
        _adPanelRunSettingsRow1 = adPanel.GetAdWinRowPanel(1);
        _adPanelRunSettingsRow2 = adPanel.GetAdWinRowPanel(3);
        _adPanelRunSettingsRow3 = adPanel.GetAdWinRowPanel(5);

        var adCategoryCmb = adPanel.GetAdWinRibbonItem<RvtRibbonCombo>(categoriesData.Name);
        var adRangeCmb = adPanel.GetAdWinRibbonItem<RvtRibbonCombo>(rangesData.Name);
        var adMaterialCmb = adPanel.GetAdWinRibbonItem<RvtRibbonCombo>(materialsData.Name);
        var adChannelsCmb = adPanel.GetAdWinRibbonItem<RvtRibbonCombo>(channelsNumberData.Name);
        var adHeightsCmb = adPanel.GetAdWinRibbonItem<RvtRibbonCombo>(heightsData.Name);
        var adWidthCmb = adPanel.GetAdWinRibbonItem<RvtRibbonCombo>(widthData.Name);
        var adColorCmb = adPanel.GetAdWinRibbonItem<RvtRibbonCombo>(colorData.Name);
        var adCoverCmb = adPanel.GetAdWinRibbonItem<RvtRibbonCombo>(_coverSize.Name);
        _savedRunsCombo = adPanel.GetAdWinRibbonItem<RvtRibbonCombo>(savedRunsData.Name);

        // Both lists must keep the same eight members, because each control has to be reachable by
        // Name on the Revit side and by Text on the Autodesk.Windows side.
        _comboBoxes = new List<ComboBox> { _category, _range, _material, _channels, _height, _width, _color, _coverSize };
        _comboBoxesRvtRibbon = new List<RvtRibbonCombo>()
        {
            adCategoryCmb,
            adRangeCmb,
            adMaterialCmb,
            adChannelsCmb,
            adHeightsCmb,
            adWidthCmb,
            adColorCmb,
            adCoverCmb
        };

        // Runs last because it needs the buttons created above and the row panel fields assigned
        // above.
        PolishUI(
            adPanelRunSettings: adPanel,
            btnEdit: btnEditRunSettingsSplitData,
            btnPickUp: btnPickUpData,
            btnOverwrite: btnOverwriteData,
            btnAccept: btnAcceptRunSettingsSplitData,
            btnCancel: btnCancelRunSettingsSplitData,
            btnReset: btnResetRunSettingsSplitData,
            coverSizeCombo: adCoverCmb);
    }
    /// <summary>
    /// Builds the editing-mode buttons Cancel, Reset and Save, each running its own command and
    /// available on a project, and stacks them in one column; the button data is also returned so
    /// PolishUI can find the matching ribbon buttons by name.
    /// </summary>
    private void InitializeEditingRunSplitPanel(RibbonPanel panel, out PushButtonData btnCancel, out PushButtonData btnResetRunSettings, out PushButtonData btnSave)
    {
        // Each call loads a small and a large image from the assembly's embedded resources under
        // the given base name.
        ImageUtils.GetRevitImagesFromEmbeddedResources("Cancel", _assembly, out var smallImageSourceCancel, out var largeImageSourceCancel);

        ImageUtils.GetRevitImagesFromEmbeddedResources("Reset", _assembly, out var smallImageSourceReset, out var largeImageSourceReset);

        ImageUtils.GetRevitImagesFromEmbeddedResources("Save", _assembly, out var smallImageSourceSave, out var largeImageSourceSave);


        var commandName = typeof(RunSettingCancelCommand).FullName;

        var pushButtonDataCancelRunSettings = new PushButtonData(name: "btnCancelRunSettings", text: "Cancel", assemblyName: _assembly.Location, className: commandName)
        {
            AvailabilityClassName = typeof(AvailableOnProject).FullName,
            Image = smallImageSourceCancel,
            LargeImage = largeImageSourceCancel,
            ToolTip = _localizationService.Get(LocalizationKey.CancelCommandToolTip)
        };

        btnCancel = pushButtonDataCancelRunSettings;

        commandName = typeof(RunSettingResetCommand).FullName;

        var pushButtonDataResetRunSettings = new PushButtonData(name: "btnResetRunSettings", text: "Reset", assemblyName: _assembly.Location, className: commandName)
        {
            AvailabilityClassName = typeof(AvailableOnProject).FullName,
            Image = smallImageSourceReset,
            LargeImage = largeImageSourceReset,
            ToolTip = _localizationService.Get(LocalizationKey.ResetCommandToolTip)
        };

        btnResetRunSettings = pushButtonDataResetRunSettings;

        commandName = typeof(RunSettingSaveCommand).FullName;

        var pushButtonDataSaveRunSettings = new PushButtonData(name: "btnSaveRunSettings", text: "Save", assemblyName: _assembly.Location, className: commandName)
        {
            AvailabilityClassName = typeof(AvailableOnProject).FullName,
            Image = smallImageSourceSave,
            LargeImage = largeImageSourceSave,
            ToolTip = _localizationService.Get(LocalizationKey.SaveCommandToolTip)
        };

        btnSave = pushButtonDataSaveRunSettings;

        // The stacked items returned here are not kept; PolishUI looks the buttons up again by
        // name.
        panel.AddStackedItems(btnCancel, btnResetRunSettings, btnSave)
        .Select(p => p as PushButton).ToList();
    }
    /// <summary>
    /// Builds the normal-mode buttons Edit, Pick-up and Overwrite and stacks them; Pick-up and
    /// Overwrite use a different availability class from Edit, so Revit decides their enabled state
    /// through AvailableWhenNotEditingRunConfiguration.
    /// </summary>
    private void InitializeEditRunSplitPanel(RibbonPanel panel, out PushButtonData btnEdit, out PushButtonData btnPickUp, out PushButtonData btnOverwrite)
    {
        ImageUtils.GetRevitImagesFromEmbeddedResources("Edit", _assembly, out var smallImageSourceEdit, out var largeImageSourceEdit);

        ImageUtils.GetRevitImagesFromEmbeddedResources("Pick-Up", _assembly, out var smallImageSourcePickUp, out var largeImageSourcePickUp);

        ImageUtils.GetRevitImagesFromEmbeddedResources("Overwrite", _assembly, out var smallImageSourceOverwrite, out var largeImageSourceOverwrite);


        var commandName = typeof(RunSettingEditCommand).FullName;

        var btnEditRunSettingsSplitData = new PushButtonData(name: "btnEditRunSettings", text: "Edit", assemblyName: _assembly.Location, className: commandName)
        {
            AvailabilityClassName = typeof(AvailableOnProject).FullName,
            Image = smallImageSourceEdit,
            LargeImage = largeImageSourceEdit,
            ToolTip = _localizationService.Get(LocalizationKey.EditCommandToolTip)
        };

        btnEdit = btnEditRunSettingsSplitData;

        commandName = typeof(RunSettingPickCommand).FullName;

        var btnPickUpData = new PushButtonData(name: "btnPick", text: "Pick-up", assemblyName: _assembly.Location, className: commandName)
        {
            AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName,
            Image = smallImageSourcePickUp,
            LargeImage = largeImageSourcePickUp,
            ToolTip = _localizationService.Get(LocalizationKey.PickUpCommandToolTip)
        };

        btnPickUp = btnPickUpData;

        commandName = typeof(RunSettingOverwriteCommand).FullName;

        // Overwrite is the only button here that also sets LongDescription, which gives it an
        // extended tooltip.
        var btnOverwriteData = new PushButtonData(name: "btnOverwrite", text: "Overwrite", assemblyName: _assembly.Location, className: commandName)
        {
            AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName,
            Image = smallImageSourceOverwrite,
            LargeImage = largeImageSourceOverwrite,
            ToolTip = _localizationService.Get(LocalizationKey.OverwriteCommandToolTip),
            LongDescription = _localizationService.Get(LocalizationKey.OverwriteCommandExtendedToolTip)
        };

        btnOverwrite = btnOverwriteData;

        panel.AddStackedItems(btnEdit, btnPickUp, btnOverwrite)
        .Select(p => p as PushButton).ToList();
    }
    /// <summary>
    /// Creates the Region panel with a large logo label on its own row, then a row break, then the
    /// country combo added by AddCountriesCombo.
    /// </summary>
    public void InitializeRegionPanelUI()
    {

        var panelRegion = _uiApp.CreateRibbonPanel("ValmeLia", "Region");

        var adPanelRegion = UIUtils.GetAdWinRibbonPanel("ValmeLia", panelRegion);

        ImageUtils.GetRevitImagesFromEmbeddedResources("Braroren-Cable-Management-Logo", _assembly, out var smallImageSourceLogoBraroren, out var largeImageSourceLogoBraroren);

        var logoRowSource = new RibbonSubPanelSource();
        var saveRowSource = new RibbonSubPanelSource();

        var rowLogo = new RibbonRowPanel()
        {
            Id = "rowLogo",
            Source = logoRowSource,
            ShowText = false,
        };

        var saveRow = new RibbonRowPanel()
        {
            Height = 16,
            Source = saveRowSource
        };

        var labelBrarorenLogo = new RibbonLabel()
        {
            Id = "BrarorenLogo",
            ShowImage = true,
            ShowText = false,
            Size = RibbonItemSize.Large,
            ResizeStyle = RibbonItemResizeStyles.HideText,
            LargeImage = largeImageSourceLogoBraroren,
            Image = smallImageSourceLogoBraroren
        };

        // The logo is added straight to the Autodesk.Windows panel source, which the Revit API
        // panel cannot do for a label with an image.
        rowLogo.Source.Items.Add(labelBrarorenLogo);

        adPanelRegion.Source.Items.Add(rowLogo);
        // The row break makes the country combo start on a new line under the logo.
        adPanelRegion.Source.Items.Add(new RibbonRowBreak());

        AddCountriesCombo(panelRegion, adPanelRegion);
    }
    /// <summary>
    /// Fills the country combo from the countries in the data and selects the one stored in the
    /// user's preference; for example, a preference equal to a member's text selects that member.
    /// </summary>
    private void AddCountriesCombo(RibbonPanel panelRegion, Autodesk.Windows.RibbonPanel adPanelRegion)
    {
        _country = panelRegion.AddComboBox(RunSettingsProperty.Country.GetDescription());

        // Each member's name is the country code and its text is the country name, which is why
        // RunSettingsRefresh later looks the country up by Code against Current.Name.
        var countryMembers = _dataProviderService.GetCountriesAvailableInData()
        .Select(c => new ComboBoxMemberData(c.Code, c.Name)).ToList();

        IList<ComboBoxMember> members = _country.AddItems(countryMembers);

        var country = _userService.GetPreference<string>(UserSetting.Country);

        // If no member's text equals the stored preference, FirstOrDefault returns null and that
        // null is what gets assigned to Current.
        _country.Current = members.FirstOrDefault(c => c.ItemText == country);

        _countriesCombo = adPanelRegion.GetAdWinRibbonItem<RvtRibbonCombo>(RunSettingsProperty.Country.GetDescription(), false);
        // Width and MinWidth are both fixed at 90 so the combo keeps a steady size on the ribbon.
        _countriesCombo.MinWidth = 90;
        _countriesCombo.Width = 90;

        // The stored preference also seeds the Country filter, so filtering starts with the user's
        // last country before any event handler is attached.
        _filteringService.AddFilter(RunSettingsProperty.Country, country);
    }
    /// <summary>
    /// Loads the combos with every distinct value each property takes across the full type list;
    /// Country and any property without a matching combo are skipped, because no combo in
    /// _comboBoxes carries its description as Name.
    /// </summary>
    public void InitializeComboBoxes(List<TypeDefinition> types)
    {
        foreach (RunSettingsProperty property in Enum.GetValues(typeof(RunSettingsProperty)))
        {
            var comboBox = _comboBoxes.FirstOrDefault(c => c.Name == property.GetDescription());

            if (comboBox is null) continue;

            // Distinct keeps the order in which values first appear, so the members appear in the
            // order of the type list; each member gets the value as both name and text.
            IEnumerable<string> uniqueValues = types.Select(t => t.GetProperty(property)).Distinct();

            comboBox.AddItems(CreateComboBoxMemberDataList(uniqueValues));
        }
    }
    /// <summary>
    /// Packs the country combo and seven of the run combos into a RunSettings; the category combo
    /// is not passed.
    /// </summary>
    public RunSettings GetCurrentRunSelection()
    {
        return new RunSettings(_country, _range, _material, _channels, _height, _width, _color, _coverSize);
    }
    /// <summary>
    /// With no exclusions and no type, the third overload clears the filters and falls back to the
    /// first filtered type.
    /// </summary>
    public void RunSettingsRefresh(TypeDefinition? type = null)
    {
        RunSettingsRefresh((RunSettingsProperty[])null, type);
    }
    public void RunSettingsRefresh(RunSettingsProperty excludedFilter, TypeDefinition? type = null)
    {
        // Wraps a single property in an array for the main overload.
        RunSettingsRefresh([excludedFilter], type);
    }
    /// <summary>
    /// Repaints all combos. With a type, the type's country is completed first and the filters are
    /// cleared with that country; without one, the first type in FilteredTypes after clearing
    /// becomes the type to show.
    /// </summary>
    public void RunSettingsRefresh(RunSettingsProperty[]? excludedFilters, TypeDefinition? type = null)
    {
        if (type is not null)
        {
            // Must run before Clear, because it may replace SelectedCountry with a full country
            // object that Clear then receives.
            ValidateCountry(type);

            _filteringService.Clear(excludedFilters, type.SelectedCountry);

            RunSettingsRefreshComboBoxes(type);
        }
        else
        {
            _filteringService.Clear(excludedFilters, null);

            // An empty FilteredTypes list throws here, with the current country member's name in
            // the message.
            var defaultType = _dataProviderService.FilteredTypes.FirstOrDefault()
                ?? throw new ArgumentNullException("No valid types found in the filtered types for country: "
                    + _country.Current.Name + ".");

            // Current.Name is the country code given as the member name in AddCountriesCombo, so
            // this match is by Code; it gives the default type a complete country so the country
            // combo can be set by name.
            defaultType.SelectedCountry = _dataProviderService.GetCountriesAvailableInData()
                .FirstOrDefault(c => c.Code == _country.Current.Name);

            RunSettingsRefreshComboBoxes(defaultType);
        }
    }
    /// <summary>
    /// Requires a SelectedCountry with at least a name or a code, and fills the missing half from
    /// the data provider's full country list. If the lookup finds nothing the partial country is
    /// kept, and when both halves are set nothing is looked up.
    /// </summary>
    public void ValidateCountry(TypeDefinition type)
    {
        var typeSelectedCountry = type.SelectedCountry;

        if (typeSelectedCountry is null)
        {
            throw new ArgumentNullException("country");
        }

        if (typeSelectedCountry.Name is null && typeSelectedCountry.Code is null)
        {
            throw new ArgumentNullException("countryCode and Name  both can't be null");
        }

        var countries = _dataProviderService.GetCountries();

        Country? country = null;

        // Both checks read the local copy taken before any replacement, and at most one of them
        // can match, since the case where both are null has already thrown.
        if (typeSelectedCountry.Name is null)
        {
            country = countries.FirstOrDefault(c => c.Code == typeSelectedCountry.Code);

            if (country is not null)
                type.SelectedCountry = country;
        }

        if (typeSelectedCountry.Code is null)
        {
            country = countries.FirstOrDefault(c => c.Name == typeSelectedCountry.Name);

            if (country is not null)
                type.SelectedCountry = country;
        }
    }
    /// <summary>
    /// Flips the combos between locked and editable. ToggleRibbonRowPanelCombos is called while the
    /// flag still holds its old value, so its comparison always differs and every row is updated,
    /// and only then is the flag flipped.
    /// </summary>
    public void ToggleComboBoxesEnabled()
    {
        var enableComboBoxes = !RunSettingsEnabled;

        ToggleRibbonRowPanelCombos(this._adPanelRunSettingsRow1, enableComboBoxes);

        ToggleRibbonRowPanelCombos(this._adPanelRunSettingsRow2, enableComboBoxes);

        ToggleRibbonRowPanelCombos(this._adPanelRunSettingsRow3, enableComboBoxes);


        // The cover size combo is set through its Revit API wrapper as well as through its row.
        _coverSize.Enabled = enableComboBoxes;

        RunSettingsEnabled = !RunSettingsEnabled;
    }
    /// <summary>
    /// Swaps which of the two button groups is visible, using the Edit button as the marker of the
    /// current mode, so the two groups are always shown one at a time.
    /// </summary>
    public void LoadUnloadRunEditingButtons()
    {
        if (_btnEdit.IsVisible)
        {
            _btnEdit.IsVisible = false;
            _btnPickUp.IsVisible = false;
            _btnOverwrite.IsVisible = false;

            _btnCancel.IsVisible = true;
            _btnReset.IsVisible = true;
            _btnSave.IsVisible = true;
        }
        else
        {
            _btnEdit.IsVisible = true;
            _btnPickUp.IsVisible = true;
            _btnOverwrite.IsVisible = true;

            _btnCancel.IsVisible = false;
            _btnReset.IsVisible = false;
            _btnSave.IsVisible = false;
        }
    }
    /// <summary>
    /// Must run after both panel initializers, because it uses the country combo and the list of
    /// run combos they assign; calling it twice would attach each handler twice.
    /// </summary>
    public void SubscribeToEvents()
    {
        _countriesCombo.CurrentChanged += CountriesSelectionChanged;

        _comboBoxesRvtRibbon.ForEach(c =>
        {
            c.CurrentChanged += RunSettingsSelectionChanged;
        });
    }
    /// <summary>
    /// Selects the type's country in the country combo, with its handler detached so that no
    /// refresh starts again, then repaints each property combo from the type.
    /// </summary>
    private void RunSettingsRefreshComboBoxes(TypeDefinition type)
    {
        if (type.SelectedCountry is not null)
            if ((_countriesCombo.Current as RibbonItem).Text != type.SelectedCountry.Name)
                ComboBoxSetCurrent(_countriesCombo, type.SelectedCountry.Name, true);

        foreach (RunSettingsProperty property in Enum.GetValues(typeof(RunSettingsProperty)))
        {
            RunSettingsRefreshComboBox(type, property);
        }
    }
    /// <summary>
    /// Adds a stack of three disabled push buttons used only as text labels above a combo row; each
    /// button runs LabelCommand and is always available. Button names come from the lowercased
    /// text, for example "Category" becomes "categoryButtonData".
    /// </summary>
    private void CreateLabelsRow(RibbonPanel panel, Autodesk.Windows.RibbonPanel adPanel, string firstLabel, string secondLabel, string thirdLabel, int rowWidth)
    {
        if (panel is null)
        {
            throw new ArgumentNullException(nameof(panel));
        }

        if (adPanel is null)
        {
            throw new ArgumentNullException(nameof(adPanel));
        }

        if (firstLabel.IsNullOrWhiteSpace()) throw new ArgumentException(nameof(firstLabel));
        if (secondLabel.IsNullOrWhiteSpace()) throw new ArgumentException(nameof(secondLabel));
        if (thirdLabel.IsNullOrWhiteSpace()) throw new ArgumentException(nameof(thirdLabel));

        var labels = new List<string> { firstLabel, secondLabel, thirdLabel };

        var labelCommandFullName = typeof(LabelCommand).FullName;

        var pushButtonDataList = new List<PushButtonData>();

        foreach (var label in labels)
        {
            var buttonDataLabel = new PushButtonData(name: label.ToLower() + "ButtonData", text: label, assemblyName: _assembly.Location, className: labelCommandFullName)
            {
                AvailabilityClassName = typeof(AvailableAlways).FullName
            };

            pushButtonDataList.Add(buttonDataLabel);
        }

        // AddStackedItems accepts two or three items, which is why exactly three labels are
        // required.
        var result = panel.AddStackedItems(pushButtonDataList[0], pushButtonDataList[1], pushButtonDataList[2]);

        foreach (var label in result)
        {
            label.Enabled = false;

            // For the "Fake Label 1" placeholder the text is hidden in the Autodesk.Windows
            // button, so the slot keeps its space but shows nothing.
            if (label.ItemText.ToLower().Contains("fake"))
            {
                adPanel.GetAdWinRibbonItem<RibbonButton>(label.Name).ShowText = false;
            }
        }
    }
    /// <summary>
    /// Sets one combo to the type's value and shows only those members whose text occurs among the
    /// current filtered types; for example, if every filtered type has Height "60", Height keeps
    /// only "60" visible. Country has no combo in the list and returns early.
    /// </summary>
    private void RunSettingsRefreshComboBox(TypeDefinition type, RunSettingsProperty property)
    {
        var comboBox = this._comboBoxesRvtRibbon.FirstOrDefault(c => c.Text == property.GetDescription());

        if (comboBox is null) return;

        if (type is null)
        {
            comboBox.Items.OfType<RibbonItem>().ToList().ForEach(i => i.IsVisible = false);
            return;
        }

        var selectedItemValue = type.GetProperty(property);

        // Selecting before hiding matters: the selected value comes from a type, which may itself
        // be the first filtered type, so it stays among the visible members.
        ComboBoxSetCurrent(comboBox, selectedItemValue);

        var differentValues = _dataProviderService.FilteredTypes.Select(t => t.GetProperty(property)).Distinct();

        foreach (RibbonItem item in comboBox.Items.OfType<RibbonItem>())
        {
            item.IsVisible = differentValues.Contains(item.Text);
        }

        // Passing the static flag means enabling only changes while the panel is in editing mode.
        ComboBoxMembersToggleEnable(comboBox, RunSettingsEnabled);
    }
    /// <summary>
    /// In editing mode a combo is enabled only when it offers a real choice: with zero or one
    /// visible member it is disabled, and with two or more it is enabled. Outside editing mode
    /// IsEnabled is left as it is.
    /// </summary>
    private void ComboBoxMembersToggleEnable(RvtRibbonCombo comboBox, bool runSettingsEnabled)
    {
        var visibleItems = ComboBoxGetVisibleItems(comboBox);

        if (visibleItems.Count() == 1)
        {
            if (runSettingsEnabled)
                comboBox.IsEnabled = false;
        }
        else if (visibleItems.Count() == 0)
        {
            if (runSettingsEnabled)
                comboBox.IsEnabled = false;
        }
        else
        {
            if (runSettingsEnabled)
                comboBox.IsEnabled = true;
        }
    }
    private IEnumerable<RibbonItem> ComboBoxGetVisibleItems(RvtRibbonCombo comboBox)
    {
        return comboBox.Items.OfType<RibbonItem>().Where(i => i.IsVisible);
    }
    /// <summary>
    /// Handles a user change of country: it stores the new country name as the user's preference,
    /// replaces the Country filter, clears every other filter and repaints from the first type that
    /// matches the new country.
    /// </summary>
    private void CountriesSelectionChanged(object sender, RibbonPropertyChangedEventArgs e)
    {
        var ribbonItem = e.NewValue as RibbonItem;

        if (ribbonItem is not null)
            _userService.SetPreference(UserSetting.Country, ribbonItem.Text);

        // The filter stores the country name, which matches how AddCountriesCombo seeds it from
        // the stored preference.
        _filteringService.AddFilter(RunSettingsProperty.Country, ribbonItem.Text);

        // Country is the only excluded property, so the filter just set survives while choices for
        // every other property are dropped.
        _filteringService.Clear([RunSettingsProperty.Country], null);

        RunSettingsRefresh();
    }
    /// <summary>
    /// Handles a user change in one run combo: the new value is added as a filter for that combo's
    /// property, and a refresh then repaints every combo from the first type that passes all
    /// filters.
    /// </summary>
    private void RunSettingsSelectionChanged(object sender, RibbonPropertyChangedEventArgs e)
    {
        var comboBox = sender as RibbonCombo;

        // A combo whose text matches no description yields the enum's default value; only Undefined is
        // rejected explicitly.
        var property = Enum.GetValues(typeof(RunSettingsProperty)).Cast<RunSettingsProperty>().FirstOrDefault(i => i.GetDescription() == comboBox.Text);

        if (property == RunSettingsProperty.Undefined) return;

        var newValue = e.NewValue as RibbonItem;

        _filteringService.AddFilter(property, newValue.Text);

        // Every property that has a filter is passed as excluded, so all earlier choices are kept
        // and each selection narrows FilteredTypes further.
        var excludedFilters = _filteringService.Filters.Select(f => f.Property).ToArray();

        RunSettingsRefresh(excludedFilters);
    }
    /// <summary>
    /// Finishes the Run configuration panel after it is built: it keeps the Autodesk.Windows
    /// buttons, hides the editing group so only Edit, Pick-up and Overwrite show, sets the widths
    /// of the combo rows and locks the combos.
    /// </summary>
    private void PolishUI(Autodesk.Windows.RibbonPanel adPanelRunSettings, PushButtonData btnEdit, PushButtonData btnPickUp, PushButtonData btnOverwrite, PushButtonData btnAccept, PushButtonData btnCancel, PushButtonData btnReset, RvtRibbonCombo coverSizeCombo)
    {
        _btnEdit = adPanelRunSettings.GetAdWinRibbonItem<RibbonButton>(btnEdit.Name);
        _btnPickUp = adPanelRunSettings.GetAdWinRibbonItem<RibbonButton>(btnPickUp.Name);
        _btnOverwrite = adPanelRunSettings.GetAdWinRibbonItem<RibbonButton>(btnOverwrite.Name);
        _btnSave = adPanelRunSettings.GetAdWinRibbonItem<RibbonButton>(btnAccept.Name);
        _btnCancel = adPanelRunSettings.GetAdWinRibbonItem<RibbonButton>(btnCancel.Name);
        _btnReset = adPanelRunSettings.GetAdWinRibbonItem<RibbonButton>(btnReset.Name);

        // Cancel, Reset and Save start hidden; LoadUnloadRunEditingButtons later shows them in
        // place of the normal group.
        _btnSave.IsVisible = false;
        _btnCancel.IsVisible = false;
        _btnReset.IsVisible = false;

        // The first combo row gets 90 and the other two 55; both MinWidth and Width are set.
        UpdateRowPanelWidth(_adPanelRunSettingsRow1, 90);
        UpdateRowPanelWidth(_adPanelRunSettingsRow2, 55);
        UpdateRowPanelWidth(_adPanelRunSettingsRow3, 55);

        ToggleComboBoxesEnabled();
    }
    /// <summary>
    /// Sets the minimum width of every item in a row, disables it, and hides any item whose Id
    /// contains "fake".
    /// </summary>
    private void FormatLabel(RibbonRowPanel rowPanel, int width)
    {
        foreach (RibbonItem item in rowPanel.Items)
        {
            item.MinWidth = width;
            item.IsEnabled = false;

            if (item.Id is not null)
                if (item.Id.Contains("fake"))
                    item.IsVisible = false;
        }
    }
    /// <summary>
    /// Both values are set so the item can neither shrink below nor grow past the given width.
    /// </summary>
    private void UpdateRowPanelWidth(RibbonRowPanel rowPanel, int width)
    {
        foreach (RibbonItem item in rowPanel.Items)
        {
            item.MinWidth = width;
            item.Width = width;
        }
    }
    /// <summary>
    /// Only acts when the requested state differs from the static flag; ToggleComboBoxesEnabled
    /// relies on calling this before it updates the flag.
    /// </summary>
    private void ToggleRibbonRowPanelCombos(RibbonRowPanel row, bool enable)
    {
        if (RunSettingsEnabled != enable)
            row.Items.OfType<RvtRibbonCombo>().ToList().ForEach(c => c.IsEnabled = enable);
    }
    /// <summary>
    /// Selects the member whose text equals the value, with the matching change handler detached so
    /// this programmatic change does not start a refresh of its own. The country handler is chosen
    /// when the combo is the country combo or isCountry is set; if no member matches, Current
    /// becomes null.
    /// </summary>
    private void ComboBoxSetCurrent(RvtRibbonCombo comboBox, string memberValue, bool isCountry = false)
    {
        if ((comboBox.Text == RunSettingsProperty.Country.GetDescription()) | isCountry)
        {
            comboBox.CurrentChanged -= CountriesSelectionChanged;

            comboBox.Current = comboBox.Items.OfType<RibbonItem>().FirstOrDefault(i => i.Text == memberValue);

            comboBox.CurrentChanged += CountriesSelectionChanged;
        }
        else
        {
            comboBox.CurrentChanged -= RunSettingsSelectionChanged;

            comboBox.Current = comboBox.Items.OfType<RibbonItem>().FirstOrDefault(i => i.Text == memberValue);

            comboBox.CurrentChanged += RunSettingsSelectionChanged;
        }
    }
    /// <summary>
    /// Each value becomes both the member name and its text, so later lookups by either give the
    /// same result.
    /// </summary>
    private List<ComboBoxMemberData> CreateComboBoxMemberDataList(IEnumerable<string> values)
    {
        return values.Select(t => new ComboBoxMemberData(t, t)).ToList();
    }
}
