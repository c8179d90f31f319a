// Stand-in for Ninject: the request for a service, the context an instance is built in, the
// reference to the built instance, and providers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Parameters;
using Ninject.Planning.Bindings;
using Ninject.Planning.Targets;

namespace Ninject.Activation
{
    public interface IRequest
    {
        Type Service { get; }
        /// <summary>The context of the object this one is injected into; null for a Get on the kernel.</summary>
        IContext ParentContext { get; }
        /// <summary>The constructor parameter being filled; null for a Get on the kernel.</summary>
        ITarget Target { get; }
    }

    public interface IContext
    {
        IKernel Kernel { get; }
        IRequest Request { get; }
        IBinding Binding { get; }
        ICollection<IParameter> Parameters { get; }
    }

    public class Request : IRequest
    {
        public Request(Type service, IContext parentContext, ITarget target)
        {
            Service = service;
            ParentContext = parentContext;
            Target = target;
        }

        public Type Service { get; private set; }
        public IContext ParentContext { get; private set; }
        public ITarget Target { get; private set; }
    }

    public class Context : IContext
    {
        public Context(IKernel kernel, IRequest request, IBinding binding)
        {
            Kernel = kernel;
            Request = request;
            Binding = binding;
            Parameters = binding.Parameters.ToList();
        }

        public IKernel Kernel { get; private set; }
        public IRequest Request { get; private set; }
        public IBinding Binding { get; private set; }
        public ICollection<IParameter> Parameters { get; private set; }
    }

    public class InstanceReference
    {
        public object Instance { get; set; }
    }

    public interface IProvider
    {
        object Create(IContext context);
    }

    public abstract class Provider<T> : IProvider
    {
        public object Create(IContext context)
        {
            return CreateInstance(context);
        }

        protected abstract T CreateInstance(IContext context);
    }
}

namespace Ninject.Planning.Targets
{
    /// <summary>Where an injected value goes.</summary>
    public interface ITarget
    {
        string Name { get; }
        Type Type { get; }
        MemberInfo Member { get; }
    }

    public class ParameterTarget : ITarget
    {
        public ParameterTarget(ParameterInfo parameter)
        {
            Parameter = parameter;
        }

        public ParameterInfo Parameter { get; private set; }
        public string Name { get { return Parameter.Name; } }
        public Type Type { get { return Parameter.ParameterType; } }
        public MemberInfo Member { get { return Parameter.Member; } }
    }
}

namespace Ninject.Parameters
{
    using Ninject.Activation;

    public interface IParameter
    {
        string Name { get; }
        object GetValue(IContext context, ITarget target);
    }

    public interface IConstructorArgument : IParameter
    {
        bool AppliesTo(ITarget target);
    }

    /// <summary>A value for the constructor parameter of the given name.</summary>
    public class ConstructorArgument : IConstructorArgument
    {
        private readonly Func<IContext, object> _callback;

        public ConstructorArgument(string name, object value) : this(name, context => value)
        {
        }

        public ConstructorArgument(string name, Func<IContext, object> callback)
        {
            Name = name;
            _callback = callback;
        }

        public string Name { get; private set; }

        public object GetValue(IContext context, ITarget target)
        {
            return _callback(context);
        }

        public bool AppliesTo(ITarget target)
        {
            return target.Name == Name;
        }
    }

    /// <summary>A value for the constructor parameter of the given type.</summary>
    public class TypeMatchingConstructorArgument : IConstructorArgument
    {
        private readonly Type _type;
        private readonly Func<IContext, ITarget, object> _callback;

        public TypeMatchingConstructorArgument(Type type, Func<IContext, ITarget, object> callback)
        {
            _type = type;
            _callback = callback;
        }

        public string Name { get { return _type.FullName; } }

        public object GetValue(IContext context, ITarget target)
        {
            return _callback(context, target);
        }

        public bool AppliesTo(ITarget target)
        {
            return target.Type == _type;
        }
    }
}
