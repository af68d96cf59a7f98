// Replacement for the Onbox library, written from the add-in's callers: the dependency-injection container.
using System.Reflection;
using System.Runtime.ExceptionServices;
using Onbox.Abstractions.V9;

namespace Onbox.Core.V9
{
    // Constructor injection through the public constructor with the most parameters. Unregistered
    // concrete classes are built on every resolve; the container hands itself out as
    // IContainerResolver and IContainer.
    internal sealed class OnboxContainer : IContainer
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public OnboxContainer()
        {
            AddSingleton<IContainerResolver>(this);
            AddSingleton<IContainer>(this);
        }

        public IContainer AddSingleton<TService, TImplementation>() where TImplementation : TService
        {
            return AddShared(typeof(TService), typeof(TImplementation));
        }

        public IContainer AddSingleton<TImplementation>() where TImplementation : class
        {
            return AddShared(typeof(TImplementation), typeof(TImplementation));
        }

        public IContainer AddSingleton<TService>(TService instance)
        {
            _factories[typeof(TService)] = () => instance;
            return this;
        }

        public IContainer AddTransient<TService, TImplementation>() where TImplementation : TService
        {
            _factories[typeof(TService)] = () => Create(typeof(TImplementation));
            return this;
        }

        public IContainer AddTransient<TImplementation>() where TImplementation : class
        {
            _factories[typeof(TImplementation)] = () => Create(typeof(TImplementation));
            return this;
        }

        public IContainer Pipe<TPipeline>() where TPipeline : IContainerPipeline, new()
        {
            return new TPipeline().Pipe(this);
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type serviceType)
        {
            if (_factories.TryGetValue(serviceType, out var factory))
            {
                return factory();
            }

            if (serviceType.IsClass && !serviceType.IsAbstract && !serviceType.ContainsGenericParameters)
            {
                return Create(serviceType);
            }

            throw new InvalidOperationException("No registration for " + serviceType.FullName + ".");
        }

        internal T TryResolve<T>() where T : class
        {
            return _factories.ContainsKey(typeof(T)) ? Resolve<T>() : null;
        }

        private IContainer AddShared(Type serviceType, Type implementationType)
        {
            object instance = null;
            _factories[serviceType] = () => instance ??= Create(implementationType);
            return this;
        }

        private object Create(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException(type.FullName + " has no public constructor.");
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }
    }

    public static class OnboxCoreExtensions
    {
        public static IContainer AddOnboxCore(this IContainer container)
        {
            return container;
        }

        public static IContainer AddFileLogging(this IContainer container)
        {
            return container;
        }
    }
}

namespace Onbox.Core.V9.Services
{
    internal static class NamespaceMarker
    {
    }
}
