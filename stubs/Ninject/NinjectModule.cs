// Stand-in for Ninject: modules, which make their bindings in Load when the kernel loads them.
using Ninject.Syntax;

namespace Ninject.Modules
{
    public interface INinjectModule
    {
        void OnLoad(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule
    {
        /// <summary>The kernel loading this module; set before Load runs, so Load may resolve from it.</summary>
        public IKernel Kernel { get; private set; }

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        public abstract void Load();

        public IBindingToSyntax<T> Bind<T>()
        {
            return Kernel.Bind<T>();
        }

        public IBindingToSyntax<T1, T2> Bind<T1, T2>()
        {
            return Kernel.Bind<T1, T2>();
        }

        public IBindingToSyntax<T1, T2, T3> Bind<T1, T2, T3>()
        {
            return Kernel.Bind<T1, T2, T3>();
        }

        public void Unbind<T>()
        {
            Kernel.Unbind<T>();
        }
    }
}
