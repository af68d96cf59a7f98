// Replacement for the Onbox library, written from the add-in's callers: the Revit application and command bases and command error handling.
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Onbox.Abstractions.V9;
using Onbox.Core.V9;
using Onbox.Revit.V9;
using Onbox.Revit.V9.Applications;
using Onbox.Revit.V9.Commands.ErrorHandlers;

namespace Onbox.Revit.V9
{
    // Names the container an application and its commands share.
    [AttributeUsage(AttributeTargets.Class)]
    public class ContainerProviderAttribute : Attribute
    {
        public ContainerProviderAttribute(string guid)
        {
            Guid = new Guid(guid);
        }

        public Guid Guid { get; }
    }
}

namespace Onbox.Revit.V9.Applications
{
    // Revit's OnStartup creates the container for the application's ContainerProvider and hands it
    // to the override; commands of RevitAppCommand<TApp> find it there until OnShutdown.
    public abstract class RevitApp : IExternalApplication
    {
        private static readonly Dictionary<string, IContainer> Containers = new Dictionary<string, IContainer>();
        private IContainer _container;

        public abstract Result OnStartup(IContainer container, UIControlledApplication application);
        public abstract Result OnShutdown(IContainerResolver container, UIControlledApplication application);

        public Result OnStartup(UIControlledApplication application)
        {
            _container = new OnboxContainer();
            Containers[KeyOf(GetType())] = _container;
            return OnStartup(_container, application);
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                return OnShutdown(_container, application);
            }
            finally
            {
                Containers.Remove(KeyOf(GetType()));
            }
        }

        internal static IContainer FindContainer(Type appType)
        {
            return Containers.TryGetValue(KeyOf(appType), out var container) ? container : null;
        }

        private static string KeyOf(Type appType)
        {
            return appType.GetCustomAttribute<ContainerProviderAttribute>()?.Guid.ToString() ?? appType.FullName;
        }
    }
}

namespace Onbox.Revit.V9.Commands
{
    // Runs the override with TApp's container. An exception goes to the registered
    // IRevitCommandErrorHandler; when it handles it the command returns Failed, else it propagates.
    public abstract class RevitAppCommand<TApp> : IExternalCommand where TApp : RevitApp
    {
        public abstract Result Execute(IContainerResolver container, ExternalCommandData commandData, ref string message, ElementSet elements);

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var container = RevitApp.FindContainer(typeof(TApp));
            if (container == null)
            {
                message = typeof(TApp).FullName + " has not been started.";
                return Result.Failed;
            }

            try
            {
                return Execute(container, commandData, ref message, elements);
            }
            catch (Exception exception)
            {
                var handler = ((OnboxContainer)container).TryResolve<IRevitCommandErrorHandler>();
                if (handler != null && handler.Handle(new CommandInfo(GetType()), exception))
                {
                    return Result.Failed;
                }

                throw;
            }
        }
    }

    public static class RevitCommandErrorHandlingExtensions
    {
        public static IContainer AddRevitCommandErrorHandling<THandler>(this IContainer container)
            where THandler : class, IRevitCommandErrorHandler, new()
        {
            return container.AddSingleton<IRevitCommandErrorHandler, THandler>();
        }
    }

    internal sealed class CommandInfo : ICommandInfo
    {
        public CommandInfo(Type commandType)
        {
            CommandType = commandType;
        }

        public Type CommandType { get; }
    }
}

namespace Onbox.Revit.V9.Commands.ErrorHandlers
{
    public interface ICommandInfo
    {
        Type CommandType { get; }
    }

    public interface IRevitCommandErrorHandler
    {
        bool Handle(ICommandInfo commandInfo, Exception exception);
    }
}
