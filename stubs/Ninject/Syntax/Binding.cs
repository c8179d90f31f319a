// Stand-in for Ninject: a binding (services, target, scope, name, condition, arguments) and the
// fluent syntax the modules use to make it.
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Activation;
using Ninject.Parameters;
using Ninject.Planning.Targets;

namespace Ninject.Planning.Bindings
{
    public interface IBinding
    {
        IList<Type> Services { get; }
        string Name { get; }
        Type ImplementationType { get; }
        IList<IParameter> Parameters { get; }
    }

    public class Binding : IBinding
    {
        private IProvider _provider;

        public Binding(IEnumerable<Type> services)
        {
            Services = services.ToList();
            Parameters = new List<IParameter>();
        }

        public IList<Type> Services { get; private set; }
        public string Name { get; set; }
        public Type ImplementationType { get; set; }
        public Type ProviderType { get; set; }
        public Func<IRequest, bool> Condition { get; set; }
        public bool IsSingleton { get; set; }
        public IList<IParameter> Parameters { get; private set; }
        public bool HasInstance { get; private set; }
        public object Instance { get; private set; }

        public void SetInstance(object instance)
        {
            Instance = instance;
            HasInstance = true;
        }

        public void SetConstant(object instance)
        {
            ImplementationType = instance.GetType();
            IsSingleton = true;
            SetInstance(instance);
        }

        /// <summary>The provider is built through the kernel once per binding.</summary>
        public IProvider GetProvider(IKernel kernel)
        {
            // Ninject resolves the provider from the kernel on every activation; this stub keeps
            // the first one.
            return _provider ?? (_provider = (IProvider)kernel.Get(ProviderType));
        }
    }
}

namespace Ninject.Syntax
{
    using Ninject.Planning.Bindings;

    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<T> ToProvider<TProvider>() where TProvider : IProvider;
    }

    public interface IBindingToSyntax<T1, T2>
    {
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T1, T2;
    }

    public interface IBindingToSyntax<T1, T2, T3>
    {
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T1, T2, T3;
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope();
        IBindingWhenInNamedWithOrOnSyntax<T> Named(string name);
        IBindingWhenInNamedWithOrOnSyntax<T> WhenAnyAncestorNamed(string name);
        IBindingWhenInNamedWithOrOnSyntax<T> WithConstructorArgument(string name, object value);
        IBindingWhenInNamedWithOrOnSyntax<T> WithConstructorArgument(string name, Func<IContext, object> callback);
        IBindingWhenInNamedWithOrOnSyntax<T> WithConstructorArgument<TValue>(TValue value);
    }

    internal class BindingBuilder<T> : IBindingToSyntax<T>
    {
        protected readonly Binding Binding;

        public BindingBuilder(Binding binding)
        {
            Binding = binding;
        }

        public IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T
        {
            return Target<TImplementation>();
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToProvider<TProvider>() where TProvider : IProvider
        {
            Binding.ProviderType = typeof(TProvider);
            return new BindingConfigurationBuilder<T>(Binding);
        }

        protected IBindingWhenInNamedWithOrOnSyntax<TImplementation> Target<TImplementation>()
        {
            Binding.ImplementationType = typeof(TImplementation);
            return new BindingConfigurationBuilder<TImplementation>(Binding);
        }
    }

    internal class BindingBuilder<T1, T2> : BindingBuilder<T1>, IBindingToSyntax<T1, T2>
    {
        public BindingBuilder(Binding binding) : base(binding) { }

        IBindingWhenInNamedWithOrOnSyntax<TImplementation> IBindingToSyntax<T1, T2>.To<TImplementation>()
        {
            return Target<TImplementation>();
        }
    }

    internal class BindingBuilder<T1, T2, T3> : BindingBuilder<T1>, IBindingToSyntax<T1, T2, T3>
    {
        public BindingBuilder(Binding binding) : base(binding) { }

        IBindingWhenInNamedWithOrOnSyntax<TImplementation> IBindingToSyntax<T1, T2, T3>.To<TImplementation>()
        {
            return Target<TImplementation>();
        }
    }

    internal class BindingConfigurationBuilder<T> : IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly Binding _binding;

        public BindingConfigurationBuilder(Binding binding)
        {
            _binding = binding;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope()
        {
            _binding.IsSingleton = true;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> Named(string name)
        {
            _binding.Name = name;
            return this;
        }

        /// <summary>Holds when a binding named so built any object above this one in the resolution.</summary>
        public IBindingWhenInNamedWithOrOnSyntax<T> WhenAnyAncestorNamed(string name)
        {
            _binding.Condition = request =>
            {
                for (var context = request.ParentContext; context != null; context = context.Request.ParentContext)
                {
                    if (context.Binding != null && context.Binding.Name == name) return true;
                }
                return false;
            };
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> WithConstructorArgument(string name, object value)
        {
            _binding.Parameters.Add(new ConstructorArgument(name, value));
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> WithConstructorArgument(string name, Func<IContext, object> callback)
        {
            _binding.Parameters.Add(new ConstructorArgument(name, callback));
            return this;
        }

        /// <summary>The value goes to the constructor parameter of type TValue.</summary>
        public IBindingWhenInNamedWithOrOnSyntax<T> WithConstructorArgument<TValue>(TValue value)
        {
            _binding.Parameters.Add(new TypeMatchingConstructorArgument(typeof(TValue), (context, target) => value));
            return this;
        }
    }
}
