/*
 * Drives the run-settings panel: it initializes the region and settings panels and the combo boxes
 * from a type list, subscribes to events, toggles controls, and reads the current selection as
 * RunSettings.
 */
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Models;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IRunSettingsUIService
    {
        TypeDefinition InitialConfiguration { get; set; }

        RunSettings GetCurrentRunSelection();

        void InitializeComboBoxes(List<TypeDefinition> types);

        void InitializeRegionPanelUI();

        void InitializeRunSettingsPanelUI();

        void LoadUnloadRunEditingButtons();

        /// <summary>
        /// The three refresh overloads exclude no filter property, one, or an array of them, and
        /// each optionally takes a type.
        /// </summary>
        void RunSettingsRefresh(TypeDefinition type = null);

        void RunSettingsRefresh(RunSettingsProperty excludedFilter, TypeDefinition type = null);

        void RunSettingsRefresh(RunSettingsProperty[] excludedFilters, TypeDefinition type = null);

        void SubscribeToEvents();

        void ToggleComboBoxesEnabled();
    }
}
