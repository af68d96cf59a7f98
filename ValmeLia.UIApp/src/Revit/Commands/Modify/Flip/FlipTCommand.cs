/*
 * Flips a T fitting by rotating it half a turn about the line through its first and third end
 * connectors. The picked element must be a valid system element whose type is the tee fitting of
 * its own cable tray type, and its second end connector must be free. One transaction disconnects
 * the end connectors, rotates the element and inverts its ChangeConverSide parameter when present.
 * It then offers each disconnected connector back to the element for reconnection.
 */
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models.Configurations;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Utils;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Modify.Flip
{
    [Transaction(TransactionMode.Manual)]
    public class FlipTCommand : RevitAppCommand<App>
    {
        public override Result Execute(
            IContainerResolver container, 
            ExternalCommandData commandData, 
            ref string message, 
            ElementSet elements)
        {
            var uiDoc = commandData.Application.ActiveUIDocument;
            var doc = uiDoc.Document;

            var selectionService = container.Resolve<ISelectionService>();
            var validationService = container.Resolve<IValidationService>();
            var msgService = container.Resolve<Abstractions.IMessageService>();
            var msgFactory = container.Resolve<IMessageFactory>();
            var cableMngFactory = container.Resolve<ICableManagementSystemFactory>();
            var sharedParametersFactory = container.Resolve<ISharedParametersFactory<HGSharedParameterETIMClass>>();

            var selectedElement = selectionService.PickElement(uiDoc);

            // An empty pick or Esc counts as a cancellation here, not an error.
            if (selectedElement is null) return Result.Cancelled;

            if (!validationService.IsElementValidPartOfSystem(selectedElement))
            {
                msgFactory.ErrorInvalidSelection();

                return Result.Failed;
            }

            // Level and Z offset are not needed here. Only the picked element's cable tray type is
            // used, to look up its tee.
            var selection = new SelectionDataConfiguration()
            {
                GetLevel = false,
                GetLevelZOffset = false,
            };

            var selectionData = cableMngFactory.GetElementData(selectedElement, selection);
            FamilySymbol tee = cableMngFactory.GetSystemFitting(selectionData.CableTrayType, FittingType.Tee);

            // Only elements whose type is exactly that tee symbol are flipped. Any other fitting
            // of the same system is rejected.
            if (selectedElement.GetTypeId() != tee.Id)
            {
                msgService.SetTitle("ValmeLia - Invalid selection");
                msgService.Error("Selected element is not a T Element.");

                return Result.Failed;
            }

            ConnectorSet connectors = selectedElement.CollectConnectors(ConnectorType.End);
            // If end connector 2 is connected, the command returns Failed and shows no message. If
            // connector 2 is absent, the command carries on.
            Connector connected = connectors.GetConnector(2);
            if (connected != null && connected.IsConnected)
            {
                return Result.Failed;
            }

            TransactionManager.Modify(doc,
                settings => settings.Transaction.SetName("ValmeLia - Flip T Element"))
                .Commit((_, _) =>
                {

                    var electricalConnectorCollection = selectedElement.Disconnect(ConnectorType.End).ToList();
                    // The connector set was collected before the disconnect. The axis points are
                    // read here, before the rotation moves them.
                    XYZ outer = connectors.GetConnector(1).Origin;
                    XYZ middle = connectors.GetConnector(3).Origin;
                    var line = Line.CreateBound(
                        outer,
                        middle);
                    // Rotates half a turn, pi in radians. A point at perpendicular offset d from
                    // the axis ends at offset minus d, so with an axis along X, a connector facing
                    // +Y afterwards faces -Y.
                    ElementTransformUtils.RotateElement(doc, selectedElement.Id, line, 180.0.FromDegrees());

                    var switchCoverSide = sharedParametersFactory.GetParameter(HGSharedParameterETIMClass.ChangeConverSide, selectedElement);
                    if (switchCoverSide != null) switchCoverSide.Set(!switchCoverSide.AsBool());

                    if (electricalConnectorCollection is null) return;

                    if (electricalConnectorCollection.Any())
                    {
                        foreach (var item in electricalConnectorCollection)
                        {
                            // Reconnection runs after the rotation, so each former partner is
                            // tried against the moved connectors.
                            selectedElement.TryReconnecting(item, 0.1, new System.Collections.Generic.List<int> { 2 });
                        }
                    }
                });

            return Result.Succeeded;
        }
    }
}
