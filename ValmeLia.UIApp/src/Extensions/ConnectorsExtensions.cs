using System.Diagnostics.CodeAnalysis;
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Extensions;

public static class ConnectorsExtensions
{
    /// <summary>
    /// An empty sequence throws instead of returning null. The sequence is enumerated twice, once
    /// by Any and once by the loop.
    /// </summary>
    public static Connector? GetClosest(this IEnumerable<Connector> connectors, XYZ point)
    {
        if (connectors == null)
            throw new ArgumentNullException(nameof(connectors), "Connectors collection cannot be null.");

        if (!connectors.Any())
            throw new ArgumentException("Connectors collection cannot be empty.", nameof(connectors));

        if (point == null)
            throw new ArgumentNullException(nameof(point), "Point cannot be null.");

        Connector closestConnector = null;
        var closestDistance = double.MaxValue;

        foreach (var connector in connectors)
        {
            var distance = connector.Origin.DistanceTo(point);
            // The strict less-than keeps the first of several equally distant connectors.
            if (!(distance < closestDistance)) continue;
            closestConnector = connector;
            closestDistance = distance;
        }

        return closestConnector;
    }

    /// <summary>
    /// Items that are not Connector are skipped, so the result is null if the set holds none.
    /// </summary>
    public static Connector? GetClosest(this ConnectorSet connectors, XYZ point)
    {
        if (connectors == null)
            throw new ArgumentNullException(nameof(connectors), "Connectors collection cannot be null.");

        if (connectors.Size == 0)
            throw new ArgumentException("Connectors collection cannot be empty.", nameof(connectors));

        if (point == null)
            throw new ArgumentNullException(nameof(point), "Point cannot be null.");

        var closestDistance = double.MaxValue;
        Connector? closestConnector = null;

        foreach (var connector in connectors)
        {
            if (connector is not Connector c) continue;

            var distance = c.Origin.DistanceTo(point);
            if (!(distance < closestDistance)) continue;
            closestConnector = c;
            closestDistance = distance;
        }

        return closestConnector;
    }

    /// <summary>
    /// Gets a connector from the set with the specified ID.
    /// </summary>
    public static Connector GetConnector(this ConnectorSet connectors, int id)
    {
        if (connectors == null) throw new ArgumentNullException(nameof(connectors));

        foreach (var connector in connectors)
        {
            if(connector is not Connector c) continue;
            if (c.Id == id) return c;
        }
        return null;
    }

    [SuppressMessage("ReSharper", "SimplifyLinqExpressionUseAll")]
    public static Connector GetUnconnectedConnector(this ConnectorSet connectors)
    {
        if (connectors == null) throw new ArgumentNullException(nameof(connectors));
        
        foreach (var connector in connectors)
        {
            if (connector is not Connector c) continue;

            if (!c.IsConnectorConnected()) return c;
        }
        
        return null;
    }

    /// <summary>
    /// A single reference back to the connector's own owner counts as unconnected. Two or more
    /// references always count as connected.
    /// </summary>
    private static bool IsConnectorConnected(this Connector connector)
    {
        if (connector.AllRefs.Size == 0) return false;
        if (connector.AllRefs.Size == 1 && connector.AllRefs.FirstOrDefault().Owner.Id == connector.Owner.Id) return false;

        return true;
    }

    /// <summary>
    /// Gets unconnected connectors
    /// </summary>
    /// <param name="connectors">Connectors</param>
    /// <returns>Unconnected connectors</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static IEnumerable<Connector> GetUnconnectedConnectors(this ConnectorSet connectors)
    {
        if (connectors == null) throw new ArgumentNullException(nameof(connectors));

        foreach (var connector in connectors)
        {
            if (connector is not Connector c) continue;
            if (!c.IsConnectorConnected()) yield return c;
        }
    }

    /// <summary>
    /// Only the first item is examined. If it is not a Connector, the result is null even when
    /// later items are.
    /// </summary>
    public static Connector? FirstOrDefault(this ConnectorSet connectors)
    {
        if (connectors == null) throw new ArgumentNullException(nameof(connectors));
        if (connectors.Size == 0) return null;

        foreach (var connector in connectors)
        {
            return connector as Connector;
        }

        return null;
    }

    /// <summary>
    /// Converts to List
    /// </summary>
    /// <param name="connectors">Connectors to be converted</param>
    /// <returns>Connectors List</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static List<Connector> ToList(this ConnectorSet connectors)
    {
        if (connectors == null) throw new ArgumentNullException(nameof(connectors));

        var list = new List<Connector>();
        if (connectors.Size == 0) return list;

        foreach (var c in connectors)
        {
            list.Add(c as Connector);
        }

        return list;
    }

    /// <summary>
    /// Disconnects a connector.
    /// <p>Note: Only disconnects if the connector is connected to another element.</p>
    /// </summary>
    /// <param name="connector">The connector to disconnect</param>
    /// <returns>The connector it was disconnected from or null if disconnection isn't possible</returns>
    public static Connector? DisconnectConnector(this Connector connector)
    {
        if (connector == null) return null;

        foreach (Connector connectedConnector in connector.AllRefs)
        {
            if (connectedConnector.Owner.Id == connector.Owner.Id) continue;
            connector.DisconnectFrom(connectedConnector);

            return connectedConnector;
        }

        return null;
    }

    /// <summary>
    /// <p>Disconnect 2 connectors from an element and returns the connectors they were connected to</p>
    /// <p>The method is optimized to work with elements having 2 connectors</p>
    /// </summary>
    /// <param name="element">Elements which the connectors belong to</param>
    /// <param name="startConnection">Connector start connection after disconnecting</param>
    /// <param name="endConnection">Connector end connection after disconnecting</param>
    /// <param name="startConnectionId">Start connector id</param>
    /// <param name="endConnectionId">End connector id</param>
    /// <exception cref="ArgumentException"></exception>
    public static void Disconnect(this Element element, out Connector startConnection, out Connector endConnection, int startConnectionId = 0, int endConnectionId = 1)
    {
        startConnection = null;
        endConnection = null;

        var connectors = element.CollectConnectors();
        if (connectors == null || connectors.Size == 0) return;
        if (connectors.Size != 2)
            throw new ArgumentException("This method only suppert element with 2 connectors.");

        var startConnector = connectors.GetConnector(startConnectionId);
        var endConnector = connectors.GetConnector(endConnectionId);

        startConnection = startConnector.DisconnectConnector();
        endConnection =  endConnector.DisconnectConnector();
    }

    /// <summary>
    /// Disconnect all connectors
    /// </summary>
    /// <param name="element">Element which the connectors belong to</param>
    /// <param name="connectorTypeFilter">Connector type</param>
    /// <returns>The other elements' connectors that were disconnected, empty if element does not have a valid connector set</returns>
    public static IEnumerable<Connector> Disconnect(this Element element, ConnectorType connectorTypeFilter = ConnectorType.End)
    {
        var disconnected = new List<Connector>();
        var connectors = element.CollectConnectors(connectorTypeFilter);
        if (connectors == null || connectors.Size == 0) return disconnected;

        foreach (var c in connectors)
        {
            if (c is not Connector cc || !cc.IsValidObject) continue;

            // AllRefs is read once. The other elements' connectors are collected before this
            // connector is disconnected from each of them.
            var connectedConnectors = cc.AllRefs;
            var others = new List<Connector>();
            foreach (var connectedConnector in connectedConnectors)
            {
                if (connectedConnector is not Connector ccc || !ccc.IsValidObject || ccc.Owner.Id == cc.Owner.Id) continue;
                others.Add(ccc);
            }

            foreach (var connector in others)
            {
                cc.DisconnectFrom(connector);
            }
            disconnected.AddRange(others);
        }

        return disconnected;
    }

    /// <summary>
    /// <p>Gets the connected connector.</p>
    /// <p>The method assumes that there is only one connection from each connector connector</p>
    /// </summary>
    /// <returns>Connector or null if not found or connector is not connected</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static Connector? GetConnectedConnector(this Connector connector)
    {
        if (connector == null) throw new ArgumentNullException(nameof(connector));

        Connector? connectedConnector = null;
        if (connector.IsConnected)
        {
            foreach (var c in connector.AllRefs)
            {
                if (c is not Connector cc || cc.Owner.Id == connector.Owner.Id) continue;
                connectedConnector = cc;
                break;
            }
        }

        return connectedConnector;
    }
}
