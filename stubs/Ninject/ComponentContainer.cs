// Stand-in for Ninject: the kernel's container of its own components (the interception
// extension keeps its proxy factory, request factory, advice registry and injector factory here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ninject.Components
{
    public interface IComponentContainer
    {
        /// <summary>Registers (or replaces) the implementation of a component.</summary>
        void Add<TComponent, TImplementation>() where TImplementation : TComponent;
        bool Has<T>();
        /// <summary>The one instance of the component, built on first use.</summary>
        T Get<T>();
    }

    internal class ComponentContainer : IComponentContainer, IDisposable
    {
        private readonly IKernel _kernel;
        private readonly Dictionary<Type, Type> _implementations = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public ComponentContainer(IKernel kernel)
        {
            _kernel = kernel;
        }

        public void Add<TComponent, TImplementation>() where TImplementation : TComponent
        {
            lock (_implementations)
            {
                _implementations[typeof(TComponent)] = typeof(TImplementation);
                _instances.Remove(typeof(TComponent));
            }
        }

        public bool Has<T>()
        {
            lock (_implementations)
            {
                return _implementations.ContainsKey(typeof(T));
            }
        }

        public T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        private object Get(Type component)
        {
            lock (_implementations)
            {
                object instance;
                if (_instances.TryGetValue(component, out instance)) return instance;
                Type implementation;
                if (!_implementations.TryGetValue(component, out implementation))
                {
                    throw new ActivationException("No component of type " + component.FullName + " is registered in the kernel.");
                }
                var constructor = implementation.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                                                .OrderByDescending(c => c.GetParameters().Length).First();
                var arguments = constructor.GetParameters().Select(p => Argument(p.ParameterType)).ToArray();
                instance = constructor.Invoke(arguments);
                _instances[component] = instance;
                return instance;
            }
        }

        private object Argument(Type type)
        {
            if (type == typeof(IKernel)) return _kernel;
            if (_implementations.ContainsKey(type)) return Get(type);
            return _kernel.Get(type);
        }

        public void Dispose()
        {
            List<object> instances;
            lock (_implementations)
            {
                instances = _instances.Values.ToList();
                _instances.Clear();
            }
            foreach (var instance in instances.OfType<IDisposable>())
            {
                instance.Dispose();
            }
        }
    }
}
