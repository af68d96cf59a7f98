using Autodesk.Windows;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValmeLia.UIApp.Extensions;
/// <summary>
/// Works on the AdWindows panel behind Source. Every lookup compares exact runtime types, so
/// subclasses of a requested type are never matched.
/// </summary>
public static class RibbonPanelExtensions
{
    /// <summary>
    /// Retrieves an AdWindows RibbonRowPanel from a RibbonPanel based on its order number.
    /// </summary>
    /// <param name="panel">The RibbonPanel containing the RibbonRowPanels.</param>
    /// <param name="orderNo">The order number (zero-based) of the RibbonRowPanel to retrieve.</param>
    /// <returns>The RibbonRowPanel at the specified order number.</returns>
    /// <exception cref="ArgumentException">Thrown when the specified order number is invalid.</exception>
    public static RibbonRowPanel GetAdWinRowPanel(this RibbonPanel panel, int orderNo)
    {
        var list = new List<RibbonRowPanel>();
        foreach (var item in panel.Source.Items)
        {
            // Exact type check: subclasses of RibbonRowPanel are skipped and do not count towards
            // orderNo.
            if (item.GetType() == typeof(RibbonRowPanel))
            {
                list.Add(item as RibbonRowPanel);
            }
        }

        // orderNo counts row panels only and ignores other items. For items [button, row, row],
        // orderNo 1 gives the second row and orderNo 2 throws.
        if (list.Count() > orderNo)
        {
            return list[orderNo];
        }

        throw new ArgumentException($"Specified RibbonRowPanel number is invalid. RibbonPanel contains only {list.Count} number of RibbonRowPanels.");
    }

    /// <summary>
    /// Retrieves a RibbonItem of the specified type from a RibbonPanel by name, with an option to search within RibbonRowPanels.
    /// </summary>
    /// <typeparam name="T">The type of RibbonItem to retrieve.</typeparam>
    /// <param name="panel">The RibbonPanel to search.</param>
    /// <param name="name">The name (or partial name) of the RibbonItem to retrieve.</param>
    /// <param name="containingRowPanel">Outputs the RibbonRowPanel containing the RibbonItem, if applicable.</param>
    /// <param name="lookRibbonRowPanels">Specifies whether to search within RibbonRowPanels (default is true).</param>
    /// <returns>The RibbonItem of the specified type and name, or default if not found.</returns>
    /// <exception cref="ArgumentNullException">Thrown when the <paramref name="panel"/> parameter is null.</exception>
    public static T GetAdWinRibbonItem<T>(this RibbonPanel panel, string name, out RibbonRowPanel containingRowPanel, bool lookRibbonRowPanels = true)
    {
        // Stays null unless the match is found inside a row panel.
        containingRowPanel = null;

        if (panel == null)
        {
            throw new ArgumentNullException(nameof(panel));
        }

        // Enumerates each unique item
        foreach (var item in panel.Source.Items)
        {
            // If RibbonItem is RibonRowPanel then look inside
            if (item.GetType() == typeof(RibbonRowPanel))
            {
                // When false, each row panel and every item in it is skipped, so only top-level
                // items can match.
                if (lookRibbonRowPanels)
                {
                    var rowPanel = item as RibbonRowPanel;
                    foreach (var ribbonItem in rowPanel.Items)
                    {
                        // If there is no matching type then next item
                        if (ribbonItem.GetType() != typeof(T))
                        {
                            continue;
                        }

                        // Case-insensitive substring match on Id, so "save" also matches "SaveAs".
                        // The first hit in panel order wins.
                        if (ribbonItem.Id.ToLower().Contains(name.ToLower()))
                        {
                            if (rowPanel != null)
                            {
                                containingRowPanel = rowPanel;
                            }

                            return (T)Convert.ChangeType(ribbonItem, typeof(T));
                        }
                    }
                }
            }
            else
            {
                // If there is no matching type then next item
                if (item.GetType() != typeof(T))
                {
                    continue;
                }

                // Top-level matches leave containingRowPanel null.
                if (item.Id.ToLower().Contains(name.ToLower()))
                {
                    return (T)Convert.ChangeType(item, typeof(T));
                }
            }
        }

        // if matching RibbonItem cannot be found then return default
        return default;
    }

    /// <summary>
    /// Same search, discarding the containing row panel.
    /// </summary>
    public static T GetAdWinRibbonItem<T>(this RibbonPanel panel, string name, bool lookRibbonRowPanels = true)
    {
        return panel.GetAdWinRibbonItem<T>(name, out _, lookRibbonRowPanels);
    }

    /// <summary>
    /// Retrieves the RibbonRowPanel that contains a RibbonItem of a specified type with a specified name.
    /// </summary>
    /// <typeparam name="T">The type of the RibbonItem to search for within RibbonRowPanels.</typeparam>
    /// <param name="panel">The RibbonPanel to search.</param>
    /// <param name="name">The name (or partial name) of the desired RibbonItem.</param>
    /// <returns>The RibbonRowPanel containing the RibbonItem with the specified name, if found.</returns>
    public static RibbonRowPanel GetAdWinRibbonItemRowPanel<T>(this RibbonPanel panel, string name)
    {
        // Enumerates each unique item
        foreach (var item in panel.Source.Items)
        {
            // If RibbonItem is RibonRowPanel then look inside
            if (item.GetType() == typeof(RibbonRowPanel))
            {
                var rowPanel = item as RibbonRowPanel;
                // Only items inside row panels are searched. A matching top-level item still
                // yields null.
                foreach (var ribbonItem in rowPanel.Items)
                {
                    // If there is no matching type then next item
                    if (ribbonItem.GetType() != typeof(T))
                    {
                        continue;
                    }

                    if (ribbonItem.Id.ToLower().Contains(name.ToLower()))
                    {
                        return rowPanel;
                    }
                }
            }
        }

        // if matching RibbonItem cannot be found then return null
        return null;
    }
}
