/*
 * Finds a ribbon panel on the named tab by exact name, returning null when none matches.
 */
using Autodesk.Revit.UI;
using System.Linq;

namespace ValmeLia.UIApp.Extensions.UI;
public static class UIControlledApplicationExtensions
{
    public static RibbonPanel GetRibbonPanel(this UIControlledApplication uiApp, string tabName, string panelName)
    {
        return uiApp.GetRibbonPanels(tabName).FirstOrDefault(p => p.Name == panelName);
    }
}
