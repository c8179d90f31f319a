// Stand-in for Ninject: the kernel that holds the bindings made by modules and builds instances
// from them (constructor injection, singletons, conditions, multi-injection, interception hook).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Ninject.Activation;
using Ninject.Components;
using Ninject.Extensions.Interception;
using Ninject.Extensions.Interception.ProxyFactory;
using Ninject.Extensions.Interception.Registry;
using Ninject.Modules;
using Ninject.Parameters;
using Ninject.Planning.Bindings;
using Ninject.Planning.Targets;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        NinjectSettings Settings { get; }
        IComponentContainer Components { get; }
        void Load(params INinjectModule[] modules);
        T Get<T>();
        object Get(Type service);
        IBindingToSyntax<T> Bind<T>();
        IBindingToSyntax<T1, T2> Bind<T1, T2>();
        IBindingToSyntax<T1, T2, T3> Bind<T1, T2, T3>();
        void Unbind<T>();
    }

    public class NinjectSettings
    {
        public NinjectSettings()
        {
            LoadExtensions = true;
        }

        /// <summary>This kernel never scans for extension assemblies; kept for the callers.</summary>
        public bool LoadExtensions { get; set; }

        /// <summary>When false, a provider that returns null fails the resolution.</summary>
        public bool AllowNullInjection { get; set; }
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    /// <summary>Marks the constructor (or property) the kernel should use.</summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
    }

    public class StandardKernel : IKernel
    {
        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly Dictionary<Type, Binding> _selfBindings = new Dictionary<Type, Binding>();
        private readonly List<object> _singletons = new List<object>();
        private readonly object _sync = new object();
        private bool _disposed;

        public StandardKernel(params INinjectModule[] modules) : this(new NinjectSettings(), modules)
        {
        }

        public StandardKernel(NinjectSettings settings, params INinjectModule[] modules)
        {
            Settings = settings ?? new NinjectSettings();
            Components = new ComponentContainer(this);
            var self = new Binding(new[] { typeof(IKernel) });
            self.SetConstant(this);
            _bindings.Add(self);
            Load(modules);
        }

        public NinjectSettings Settings { get; private set; }

        public IComponentContainer Components { get; private set; }

        /// <summary>Loads the modules in order, so a module may resolve what earlier ones bound.</summary>
        public void Load(params INinjectModule[] modules)
        {
            if (modules == null) return;
            foreach (var module in modules)
            {
                module.OnLoad(this);
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            return new BindingBuilder<T>(AddBinding(typeof(T)));
        }

        public IBindingToSyntax<T1, T2> Bind<T1, T2>()
        {
            return new BindingBuilder<T1, T2>(AddBinding(typeof(T1), typeof(T2)));
        }

        public IBindingToSyntax<T1, T2, T3> Bind<T1, T2, T3>()
        {
            return new BindingBuilder<T1, T2, T3>(AddBinding(typeof(T1), typeof(T2), typeof(T3)));
        }

        public void Unbind<T>()
        {
            lock (_sync)
            {
                foreach (var binding in _bindings.ToList())
                {
                    binding.Services.Remove(typeof(T));
                    if (binding.Services.Count == 0) _bindings.Remove(binding);
                }
            }
        }

        private Binding AddBinding(params Type[] services)
        {
            var binding = new Binding(services);
            lock (_sync)
            {
                _bindings.Add(binding);
            }
            return binding;
        }

        public T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        public object Get(Type service)
        {
            return Resolve(new Request(service, null, null));
        }

        #region Resolution

        private object Resolve(Request request)
        {
            var bindings = MatchingBindings(request);
            if (bindings.Count == 0)
            {
                var elementType = CollectionElementType(request.Service);
                if (elementType != null)
                {
                    return ResolveAll(request, elementType);
                }
                if (!IsSelfBindable(request.Service))
                {
                    throw new ActivationException("Error activating " + request.Service.FullName +
                        ": no matching bindings are available, and the type is not self-bindable." + ActivationPath(request));
                }
                bindings.Add(SelfBinding(request.Service));
            }
            if (bindings.Count > 1)
            {
                throw new ActivationException("Error activating " + request.Service.FullName +
                    ": more than one matching bindings are available (" +
                    string.Join(", ", bindings.Select(b => b.ImplementationType != null ? b.ImplementationType.Name : "provider")) + ")." +
                    ActivationPath(request));
            }
            return Activate(bindings[0], request);
        }

        /// <summary>All bindings of the service whose condition holds; conditional ones outrank the rest.</summary>
        private List<Binding> MatchingBindings(Request request)
        {
            var all = AllMatchingBindings(request);
            var conditional = all.Where(b => b.Condition != null).ToList();
            return conditional.Count > 0 ? conditional : all;
        }

        private List<Binding> AllMatchingBindings(Request request)
        {
            List<Binding> candidates;
            lock (_sync)
            {
                candidates = _bindings.Where(b => b.Services.Contains(request.Service)).ToList();
            }
            return candidates.Where(b => b.Condition == null || b.Condition(request)).ToList();
        }

        private object ResolveAll(Request request, Type elementType)
        {
            var elementRequest = new Request(elementType, request.ParentContext, request.Target);
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var binding in AllMatchingBindings(elementRequest))
            {
                list.Add(Activate(binding, elementRequest));
            }
            if (request.Service.IsArray)
            {
                var array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            return list;
        }

        /// <summary>T[], List&lt;T&gt;, IList&lt;T&gt;, ICollection&lt;T&gt; and IEnumerable&lt;T&gt; are filled from every binding of T.</summary>
        private static Type CollectionElementType(Type service)
        {
            if (service.IsArray && service.GetArrayRank() == 1) return service.GetElementType();
            if (!service.IsGenericType) return null;
            var definition = service.GetGenericTypeDefinition();
            if (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>) ||
                definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>) || definition == typeof(IReadOnlyCollection<>))
            {
                return service.GetGenericArguments()[0];
            }
            return null;
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string) &&
                   !typeof(Delegate).IsAssignableFrom(type);
        }

        private Binding SelfBinding(Type type)
        {
            lock (_sync)
            {
                Binding binding;
                if (!_selfBindings.TryGetValue(type, out binding))
                {
                    binding = new Binding(new[] { type }) { ImplementationType = type };
                    _selfBindings[type] = binding;
                }
                return binding;
            }
        }

        private static string ActivationPath(IRequest request)
        {
            var path = new List<string>();
            for (var r = request; r != null; r = r.ParentContext != null ? r.ParentContext.Request : null)
            {
                path.Add(r.Target != null ? r.Service.Name + " " + r.Target.Name + " into " + r.Target.Member.DeclaringType.Name : r.Service.Name);
            }
            return " Activation path: " + string.Join(" <- ", path);
        }

        private object Activate(Binding binding, Request request)
        {
            if (!binding.IsSingleton)
            {
                CheckCycle(binding, request);
                return Create(binding, request);
            }
            lock (binding)
            {
                if (!binding.HasInstance)
                {
                    CheckCycle(binding, request);
                    var instance = Create(binding, request);
                    binding.SetInstance(instance);
                    lock (_sync)
                    {
                        _singletons.Add(instance);
                    }
                }
                return binding.Instance;
            }
        }

        private static void CheckCycle(Binding binding, Request request)
        {
            for (var context = request.ParentContext; context != null; context = context.Request.ParentContext)
            {
                if (context.Binding == binding)
                {
                    throw new ActivationException("Error activating " + request.Service.FullName + ": cyclical dependency." + ActivationPath(request));
                }
            }
        }

        private object Create(Binding binding, Request request)
        {
            var context = new Context(this, request, binding);
            object instance;
            if (binding.ProviderType != null)
            {
                instance = binding.GetProvider(this).Create(context);
            }
            else
            {
                instance = Construct(binding.ImplementationType ?? request.Service, context);
            }
            if (instance == null)
            {
                if (Settings.AllowNullInjection) return null;
                throw new ActivationException("Error activating " + request.Service.FullName + ": the provider returned null." + ActivationPath(request));
            }
            var reference = new InstanceReference { Instance = instance };
            Intercept(context, reference);
            return reference.Instance;
        }

        /// <summary>
        /// Builds the type through its [Inject] constructor, else through the public constructor
        /// with the most parameters that can all be resolved.
        /// </summary>
        private object Construct(Type type, Context context)
        {
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance);
            if (constructors.Length == 0)
            {
                throw new ActivationException("Error activating " + type.FullName + ": it has no public constructor." + ActivationPath(context.Request));
            }
            var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), true)) ??
                              constructors.OrderByDescending(c => CanResolveAll(c, context) ? 1 : 0)
                                          .ThenByDescending(c => c.GetParameters().Length)
                                          .First();
            // Only constructor parameters are injected; [Inject] properties and methods stay
            // unset, while Ninject injects them after construction.
            var arguments = constructor.GetParameters().Select(p => ResolveParameter(p, context)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private bool CanResolveAll(ConstructorInfo constructor, Context context)
        {
            foreach (var parameter in constructor.GetParameters())
            {
                var target = new ParameterTarget(parameter);
                if (FindArgument(context, target) != null || parameter.HasDefaultValue) continue;
                var request = new Request(parameter.ParameterType, context, target);
                if (AllMatchingBindings(request).Count > 0 || CollectionElementType(parameter.ParameterType) != null ||
                    IsSelfBindable(parameter.ParameterType)) continue;
                return false;
            }
            return true;
        }

        private static IConstructorArgument FindArgument(Context context, ITarget target)
        {
            // Arguments named for the parameter come before those matched by type.
            var arguments = context.Parameters.OfType<IConstructorArgument>().Where(a => a.AppliesTo(target)).ToList();
            return arguments.OfType<ConstructorArgument>().FirstOrDefault() ?? arguments.FirstOrDefault();
        }

        private object ResolveParameter(ParameterInfo parameter, Context context)
        {
            var target = new ParameterTarget(parameter);
            var argument = FindArgument(context, target);
            if (argument != null)
            {
                return argument.GetValue(context, target);
            }
            var request = new Request(parameter.ParameterType, context, target);
            if (parameter.HasDefaultValue && AllMatchingBindings(request).Count == 0 && !IsSelfBindable(parameter.ParameterType))
            {
                return parameter.DefaultValue;
            }
            return Resolve(request);
        }

        /// <summary>Once an interception module is loaded, instances of advised types are handed to the proxy factory.</summary>
        private void Intercept(Context context, InstanceReference reference)
        {
            if (!Components.Has<IProxyFactory>() || reference.Instance is IInterceptor) return;
            if (!Components.Get<IAdviceRegistry>().HasAdvice(reference.Instance.GetType())) return;
            Components.Get<IProxyFactory>().Wrap(context, reference);
        }

        #endregion

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            List<object> singletons;
            lock (_sync)
            {
                singletons = _singletons.ToList();
                _singletons.Clear();
            }
            singletons.Reverse();
            foreach (var instance in singletons.OfType<IDisposable>())
            {
                if (!ReferenceEquals(instance, this)) instance.Dispose();
            }
            ((ComponentContainer)Components).Dispose();
        }
    }
}
