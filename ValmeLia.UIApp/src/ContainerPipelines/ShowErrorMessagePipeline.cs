/*
 * Registers ShowErrorMessageHandler as the Revit command error handler on the given container,
 * then returns that same container.
 */
using ValmeLia.UIApp.Revit.Commands.ErrorHandling;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.ContainerPipelines;

public class ShowErrorMessagePipeline : IContainerPipeline
{
    public IContainer Pipe(IContainer container)
    {
        container.AddRevitCommandErrorHandling<ShowErrorMessageHandler>();
        return container;
    }
}
