// Replacement for the Onbox library, written from the add-in's callers: the container and message-service abstractions.
namespace Onbox.Abstractions.V9
{
    public interface IContainerResolver
    {
        T Resolve<T>();
        object Resolve(Type serviceType);
    }

    // A later registration of the same service replaces the earlier one.
    public interface IContainer : IContainerResolver
    {
        IContainer AddSingleton<TService, TImplementation>() where TImplementation : TService;
        IContainer AddSingleton<TImplementation>() where TImplementation : class;
        IContainer AddSingleton<TService>(TService instance);
        IContainer AddTransient<TService, TImplementation>() where TImplementation : TService;
        IContainer AddTransient<TImplementation>() where TImplementation : class;
        IContainer Pipe<TPipeline>() where TPipeline : IContainerPipeline, new();
    }

    public interface IContainerPipeline
    {
        IContainer Pipe(IContainer container);
    }

    public interface IMessageService
    {
        void Error(string message);
        bool Question(string message);
        void SetTitle(string title);
        void Show(string message);
        void Warning(string message);
    }
}
