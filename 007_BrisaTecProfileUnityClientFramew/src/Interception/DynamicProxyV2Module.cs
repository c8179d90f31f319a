/*
 * Wraps each instance Ninject activates in a Castle DynamicProxy class proxy, so Ninject
 * interception advice runs around its virtual members. The module registers the proxy factory. The
 * factory's Wrap rebuilds the constructor arguments and swaps the activated instance for a proxy
 * of its concrete type, with a DynamicProxyV2Wrapper as the Castle interceptor. For each thread,
 * the wrapper remembers which type and method it is handling, so the call that re-enters the proxy
 * goes straight to the class's own body. InvocationOn decides whether the target method runs on
 * the proxy or on the original instance.
 */
using Castle.DynamicProxy;
using Ninject;
using Ninject.Activation;
using Ninject.Extensions.Interception;
using Ninject.Extensions.Interception.Injection;
using Ninject.Extensions.Interception.ProxyFactory;
using Ninject.Extensions.Interception.Registry;
using Ninject.Extensions.Interception.Request;
using Ninject.Extensions.Interception.Wrapper;
using Ninject.Parameters;
using Ninject.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;


namespace BrisaTec.ProfileUnity.Client.Framework.Interception
{
	public class DynamicProxyV2Module : InterceptionModule
	{
		#region Version Specific implementation
		/// <summary>
		/// Adds the Dynamic Proxy factory as the kernel's IProxyFactory component, then lets the
		/// base interception module finish loading.
		/// </summary>
		public override void Load()
		{
			// replace the proxy factory with the one using Dynamic Proxy
			this.Kernel.Components.Add<IProxyFactory, DynamicProxyV2ProxyFactory>();
			base.Load();
		}
		#endregion
	}

	/// <summary>
	///  Proxy factory that creates class proxies with Castle.Core's DynamicProxy.
	/// </summary>
	internal class DynamicProxyV2ProxyFactory : DynamicProxyProxyFactory
	{
		/// <summary>
		/// One options object is shared by every proxy this factory creates.
		/// </summary>
		static readonly ProxyGenerationOptions ProxyOptions = ProxyGenerationOptions.Default;

		/// <summary>
		/// A single generator per factory serves every Wrap call. Dispose drops it.
		/// </summary>
		ProxyGenerator _generator = new ProxyGenerator(new DefaultProxyBuilder(new ModuleScope(false, true)));

		public DynamicProxyV2ProxyFactory(IKernel kernel) : base(kernel) { }

		#region Version Specific Implementation


		public override void Dispose(bool disposing)
		{
			// Clears the generator only on the first explicit dispose. Later calls, and calls with
			// disposing false, go straight to the base.
			if (disposing && !IsDisposed)
			{
				this._generator = null;
			}
			base.Dispose(disposing);
		}

		public override void Wrap(IContext context, InstanceReference reference)
		{
			// Ninject interceptors are left unproxied, so advice objects are not themselves
			// intercepted.
			if (reference.Instance is Ninject.Extensions.Interception.IInterceptor)
			{
				return;
			}
			
			var interceptor = new DynamicProxyV2Wrapper(Kernel, context, reference.Instance);


			// Takes the first constructor that reflection reports and builds one argument per
			// parameter, in order. First() throws if the type has no public constructor.
			var ctorArgs = reference.Instance.GetType().GetConstructors().First().GetParameters().ToList();

			// Explicit ConstructorArgument values given for this activation take priority, matched
			// to parameters by exact name.
			var ctorSpecialArgs = context.Parameters.OfType<ConstructorArgument>().ToList();

			var finalArgs = new List<object>();

			foreach (var param in ctorArgs)
			{
				// Copied into a local that the lambda below captures.
				var param1 = param;
				var special = ctorSpecialArgs.FirstOrDefault(x => x.Name == param1.Name);
				if (special != null)
				{
					finalArgs.Add(special.GetValue(context, null));
				}
				else
				{
					object val = null;
					// Reuses the dependency the instance already holds, found by exact field type.
					// For example, a parameter of type ILog takes the value of the first ILog
					// field, so the proxy shares it instead of getting a new one.
					var field = FindField(reference.Instance.GetType(), param.ParameterType);
					if (field != null)
					{
						val = field.GetValue(reference.Instance);
					}
					if (val == null)
					{
						// Falls back to a fresh kernel resolution when no field matches or the
						// field is null.
						val = Kernel.Get(param.ParameterType);
					}

					finalArgs.Add(val);
				}
			}
			
			// The proxy is always built on the concrete class, so class-level virtual members are
			// intercepted, the constructor arguments match and the proxy is assignable to the implementation.
			var onType = reference.Instance.GetType();
			// The reference now points at a new subclass object whose constructor ran with
			// finalArgs. The original instance stays with the wrapper as its Instance.
			reference.Instance = this._generator.CreateClassProxy(onType, ProxyOptions, finalArgs.ToArray(), interceptor);
		}

		/// <summary>
		/// Matches on exact type equality, not assignability. It returns the first field in the
		/// order GetFields reports. If none matches, it recurses into base types so that private
		/// fields declared on ancestors are searched too, and returns null once the hierarchy runs
		/// out.
		/// </summary>
		private static FieldInfo FindField(Type onType, Type ofType)
		{
			FieldInfo[] fields = onType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

			foreach (FieldInfo field in fields)
			{
				if (field.FieldType == ofType)
				{
					return field;
				}
			}

			var baseType = onType.BaseType;
			if (baseType != null)
			{
				return FindField(baseType, ofType);
			}

			return null;
		}
		#endregion
	}
	
	internal class DynamicProxyV2Wrapper : StandardWrapper, Castle.DynamicProxy.IInterceptor
	{
		/// <summary>
		/// One static lock guards the per-wrapper dictionaries of every wrapper instance.
		/// </summary>
		private readonly static object Locker = new object();
		/// <summary>
		/// Keyed by managed thread id. Entries are reset to null rather than removed, so one entry
		/// can remain per thread that has used this wrapper.
		/// </summary>
		private readonly Dictionary<int, string> _invocationMethodNameDictionary = new Dictionary<int, string>();
		private readonly Dictionary<int, string> _invocationTargetTypeNameDictionary = new Dictionary<int, string>();

		public DynamicProxyV2Wrapper(IKernel kernel, IContext context, object instance) : base(kernel, context, instance) { }

		#region Version Specific Implementation

		/// <summary>
		/// Null when the current thread has no entry yet.
		/// </summary>
		private string InvocationMethodName
		{
			get
			{
				lock (Locker)
				{
					if (_invocationMethodNameDictionary.ContainsKey(Thread.CurrentThread.ManagedThreadId))
					{
						return _invocationMethodNameDictionary[Thread.CurrentThread.ManagedThreadId];
					}
				}
				return null;
			}
			set
			{
				lock (Locker) 
				{
					_invocationMethodNameDictionary[Thread.CurrentThread.ManagedThreadId] = value;
				}
			}
		}

		private string InvocationTargetTypeName
		{
			get
			{
				lock (Locker)
				{
					if (_invocationTargetTypeNameDictionary.ContainsKey(Thread.CurrentThread.ManagedThreadId))
					{
						return _invocationTargetTypeNameDictionary[Thread.CurrentThread.ManagedThreadId];
					}
				}
				return null;
			}
			set
			{
				lock (Locker)
				{
					_invocationTargetTypeNameDictionary[Thread.CurrentThread.ManagedThreadId] = value;
				}
			}
		}

		public void Intercept(Castle.DynamicProxy.IInvocation castleInvocation)
		{
			// Re-entry check. For example, the first call to Foo on a thread records (proxy type
			// name, "Foo") and runs the Ninject chain. InvocationOn then calls Foo on the proxy,
			// which comes back here. The names match, so they are cleared and Proceed runs the
			// class's own Foo body.
			if (InvocationTargetTypeName == castleInvocation.InvocationTarget.GetType().Name && InvocationMethodName == castleInvocation.Method.Name)
			{
				InvocationTargetTypeName = null;
				InvocationMethodName = null;
				castleInvocation.Proceed();
			}
			else
			{
				InvocationTargetTypeName = castleInvocation.InvocationTarget.GetType().Name;
				InvocationMethodName = castleInvocation.Method.Name;

				var request = this.CreateRequest(castleInvocation);
				Ninject.Extensions.Interception.IInvocation invocation = this.CreateInvocation(request);
				// The finally block clears the markers even when the chain throws. Otherwise the
				// next call to the same method on this thread would be taken for the re-entrant
				// one and skip the advice.
				try
				{
					invocation.Proceed();
				}
				finally
				{
					InvocationTargetTypeName = null;
					InvocationMethodName = null;
				}
				castleInvocation.ReturnValue = invocation.ReturnValue;
				if (IsInjectedProperty(request))
				{
					InvocationTargetTypeName = null;
					InvocationMethodName = null;
				}
			}
		}

		private bool IsInjectedProperty(IProxyRequest request)
		{
			// True only for accessors whose property, looked up on the target's runtime type,
			// carries Ninject's InjectAttribute. For example, "set_Log" strips its first four
			// characters to "Log".
			return (request.Method.Name.StartsWith("get_", StringComparison.InvariantCultureIgnoreCase) ||
					request.Method.Name.StartsWith("set_", StringComparison.InvariantCultureIgnoreCase))
				   && request.Target.GetType().GetProperty(request.Method.Name.Substring(4)).GetCustomAttributes(typeof(Ninject.InjectAttribute), true)
						   .Length > 0;
		}

		private IProxyRequest CreateRequest(Castle.DynamicProxy.IInvocation castleInvocation)
		{
			// The request carries the proxy, the original instance as target, the concrete method
			// and the call's arguments, so the advice registry can select interceptors for it.
			return Context.Kernel.Components
				.Get<IProxyRequestFactory>()
				.Create(Context, castleInvocation.Proxy, Instance, castleInvocation.GetConcreteMethod(), castleInvocation.Arguments,
						castleInvocation.GenericArguments);
		}

		public override Ninject.Extensions.Interception.IInvocation CreateInvocation(IProxyRequest request)
		{
			// Accessors of injected properties run on the original instance, whose injected values
			// they hold. All other methods run on the proxy and so re-enter Intercept.
			bool onProxy = !IsInjectedProperty(request);

			var components = request.Context.Kernel.Components;

			var registry = components.Get<IAdviceRegistry>();
			var factory = components.Get<IInjectorFactory>();

			IEnumerable<Ninject.Extensions.Interception.IInterceptor> interceptors = registry.GetInterceptors(request);
			IMethodInjector injector = factory.GetInjector(request.Method);

			return new InvocationOn(request, injector, interceptors, onProxy);
		}
		#endregion
	}

	internal class InvocationOn : Ninject.Extensions.Interception.Invocation.Invocation
	{
		public InvocationOn(IProxyRequest request, IMethodInjector injector, IEnumerable<Ninject.Extensions.Interception.IInterceptor> interceptors, bool onProxy) : base(request,
																																	   injector,
																																	   interceptors)
		{
			this._onProxy = onProxy;
		}

		private readonly bool _onProxy;
		/// <summary>
		/// Invokes the method through the injector, either on the proxy (which leads back into
		/// Intercept) or on the original target, using the request's arguments.
		/// </summary>
		protected override object CallTargetMethod()
		{
			return this._onProxy ? this.Injector.Invoke(this.Request.Proxy, this.Request.Arguments)
				: this.Injector.Invoke(this.Request.Target, this.Request.Arguments);
		}
	}
}
