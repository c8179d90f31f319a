// Stand-in for Ninject.Extensions.Interception.DynamicProxy: wraps an advised instance in a Castle
// DynamicProxy whose interceptor hands each call to the Ninject interceptors.
using System;
using System.Linq;
using Castle.DynamicProxy;
using Ninject.Activation;
using Ninject.Extensions.Interception.Injection;
using Ninject.Extensions.Interception.Registry;
using Ninject.Extensions.Interception.Request;
using Ninject.Parameters;
using Ninject.Planning.Targets;
using Ninject.Extensions.Interception.Wrapper;

namespace Ninject.Extensions.Interception.ProxyFactory
{
    public interface IProxyFactory : IDisposable
    {
        /// <summary>Replaces reference.Instance with a proxy around it.</summary>
        void Wrap(IContext context, InstanceReference reference);
    }

    public abstract class ProxyFactoryBase : IProxyFactory
    {
        protected ProxyFactoryBase(IKernel kernel)
        {
            Kernel = kernel;
        }

        public IKernel Kernel { get; private set; }

        public bool IsDisposed { get; private set; }

        public abstract void Wrap(IContext context, InstanceReference reference);

        public void Dispose()
        {
            Dispose(true);
        }

        public virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }

    /// <summary>
    /// Hands out an interface proxy with the instance as target when an interface was asked for,
    /// else a class proxy of the instance's class that forwards its calls to the instance.
    /// </summary>
    public class DynamicProxyProxyFactory : ProxyFactoryBase
    {
        private ProxyGenerator _generator = new ProxyGenerator();

        public DynamicProxyProxyFactory(IKernel kernel) : base(kernel) { }

        public override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed) _generator = null;
            base.Dispose(disposing);
        }

        public override void Wrap(IContext context, InstanceReference reference)
        {
            if (reference.Instance is IInterceptor) return;
            var wrapper = new DynamicProxyWrapper(Kernel, context, reference.Instance);
            var service = context.Request.Service;
            if (service.IsInterface)
            {
                reference.Instance = _generator.CreateInterfaceProxyWithTarget(service, reference.Instance, wrapper);
                return;
            }
            var type = reference.Instance.GetType();
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p =>
            {
                var target = new ParameterTarget(p);
                var argument = context.Parameters.OfType<IConstructorArgument>().FirstOrDefault(a => a.AppliesTo(target));
                return argument != null ? argument.GetValue(context, target) : Kernel.Get(p.ParameterType);
            }).ToArray();
            reference.Instance = _generator.CreateClassProxyWithTarget(type, reference.Instance, arguments, wrapper);
        }
    }
}

namespace Ninject.Extensions.Interception.Wrapper
{
    /// <summary>Holds the instance a proxy stands for and builds the invocation of each call.</summary>
    public class StandardWrapper
    {
        public StandardWrapper(IKernel kernel, IContext context, object instance)
        {
            Kernel = kernel;
            Context = context;
            Instance = instance;
        }

        public IKernel Kernel { get; private set; }
        public IContext Context { get; private set; }
        public object Instance { get; set; }

        public virtual IInvocation CreateInvocation(IProxyRequest request)
        {
            var components = request.Context.Kernel.Components;
            var interceptors = components.Get<IAdviceRegistry>().GetInterceptors(request);
            var injector = components.Get<IInjectorFactory>().GetInjector(request.Method);
            return new global::Ninject.Extensions.Interception.Invocation.Invocation(request, injector, interceptors);
        }
    }

    internal class DynamicProxyWrapper : StandardWrapper, Castle.DynamicProxy.IInterceptor
    {
        public DynamicProxyWrapper(IKernel kernel, IContext context, object instance) : base(kernel, context, instance) { }

        public void Intercept(Castle.DynamicProxy.IInvocation castleInvocation)
        {
            var method = castleInvocation.GetConcreteMethodInvocationTarget() ?? castleInvocation.GetConcreteMethod();
            var request = Context.Kernel.Components.Get<IProxyRequestFactory>()
                .Create(Context, castleInvocation.Proxy, Instance, method, castleInvocation.Arguments, castleInvocation.GenericArguments);
            var invocation = CreateInvocation(request);
            invocation.Proceed();
            castleInvocation.ReturnValue = invocation.ReturnValue;
        }
    }
}
