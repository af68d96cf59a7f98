/*
 * Wraps a Revit element together with the origins of its end connectors that are currently
 * connected. The origins are gathered once, when the wrapper is built.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Extensions;

namespace ValmeLia.UIApp.Services;

internal class ElbowWrapper
{
    public Element Element { get; set; }
    public List<XYZ> ConnectedConnectorsLocations { get; set; }

    public ElbowWrapper(Element element)
    {
        Element = element;

        var connectors = element.CollectConnectors(ConnectorType.End);

        ConnectedConnectorsLocations = new List<XYZ>();

        foreach (var item in connectors)
        {
            // Items that are not Connector objects are skipped. Unconnected end connectors add
            // nothing, so the list can be empty.
            if (item is not Connector connector)
            {
                continue;
            }

            if (connector.IsConnected)
            {
                ConnectedConnectorsLocations.Add(connector.Origin);
            }
        }
    }
}
