/*
 * Places an image-only label into a Revit ribbon panel through the AdWindows ribbon behind the
 * Revit API. A Revit panel is mapped to its AdWindows counterpart by tab name and a panel whose
 * Source name equals the Revit panel's name. AddStackedItemsWithIcon adds the large icon label,
 * then two or three stacked buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Windows;

namespace ValmeLia.UIApp.Utils
{
    public static class UIUtils
    {
        /// <summary>
        /// Read once when the class is first used; every later call shares this reference.
        /// </summary>
        private static RibbonControl _ribbon = ComponentManager.Ribbon;
        public static RibbonTab GetAdWinRibbonTab(string tabName)
        {
            return _ribbon.Tabs.FirstOrDefault(t => t.Name == tabName);
        }
        
        public static Autodesk.Windows.RibbonPanel GetAdWinRibbonPanel(string tabName, Autodesk.Revit.UI.RibbonPanel panel)
        {
            RibbonTab tab = GetAdWinRibbonTab(tabName);
            if (tab == null)
            {
                tab = new RibbonTab() { Name = tabName };
                _ribbon.Tabs.Add(tab);
            }

            // Returns null when no panel in the tab has a Source named like the Revit panel.
            return tab.Panels.FirstOrDefault(p => p.Source.Name == panel.Name);
        }

        public static RibbonLabel AddRibbonIcon(string tabName, Autodesk.Revit.UI.RibbonPanel panel, System.Windows.Media.Imaging.BitmapImage image, System.Windows.Media.Imaging.BitmapImage largeImage)
        {
            if (panel == null) throw new ArgumentNullException(nameof(panel));
            
            Autodesk.Windows.RibbonPanel adWinRibbonPanel = GetAdWinRibbonPanel(tabName, panel);
            
            // Shows only a large image, with no text, name or UID.
            var ribbonLabel = new RibbonLabel
            {
                Name = null,
                UID = null,
                Tag = null,
                LargeImage = largeImage,
                Image = image,
                ShowImage = true,
                ShowText = false,
                Size = RibbonItemSize.Large,
                ResizeStyle = RibbonItemResizeStyles.HideText
            };
            adWinRibbonPanel.Source.Items.Add(ribbonLabel);
            return ribbonLabel;
        }
        
        public static void AddStackedItemsWithIcon(UIControlledApplication uiApp, string tabName, Autodesk.Revit.UI.RibbonPanel panel, System.Windows.Media.Imaging.BitmapImage iconImage, System.Windows.Media.Imaging.BitmapImage iconLargeImage, IList<PushButtonData> buttons)
        {
            var buttonsCount = buttons.Count();
                // Counts other than two or three are rejected before anything is added to the
                // panel.
                if (buttonsCount < 2)
                {
                    throw new ArgumentException("Minimum two buttons have to be provided to create stacked items item.");
                }
                if (buttonsCount > 3)
                {
                    throw new ArgumentException("Maximum three buttons have to be provided to create stacked items item.");
                }

                AddRibbonIcon(tabName, panel, iconImage, iconLargeImage);
                if (buttonsCount == 2)
                {
                    panel.AddStackedItems(buttons[0], buttons[1]);
                }
                if (buttonsCount == 3)
                {
                    panel.AddStackedItems(buttons[0], buttons[1], buttons[2]);
                }
        }
    }
}
