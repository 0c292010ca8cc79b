// Stand-in for Ninject, which no package registry serves: the members the plugin calls, handing on to
// Microsoft.Extensions.DependencyInjection.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();
        object Get(Type service);
    }

    public class StandardKernel : IKernel
    {
        private readonly List<Binding> _bindings = new List<Binding>();
        private ServiceProvider _provider;

        public StandardKernel(params NinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.Kernel = this;
                module.Load();
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding<T>(this);
            _bindings.Add(binding);
            return binding;
        }

        /// <summary>
        /// The provider is built once, on the first Get, so later bindings are never seen, unlike
        /// Ninject; an unbound type throws InvalidOperationException even when concrete, where
        /// Ninject self-binds it, and a twice-bound type gives its last binding where Ninject
        /// throws ActivationException.
        /// </summary>
        public object Get(Type service)
        {
            if (_provider == null)
            {
                IServiceCollection services = new ServiceCollection();
                _bindings.ForEach(binding => services.Add(binding.ToDescriptor()));
                _provider = services.BuildServiceProvider();
            }

            return _provider.GetRequiredService(service);
        }

        public void Dispose() => _provider?.Dispose();
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel) => (T)kernel.Get(typeof(T));
    }

    internal abstract class Binding
    {
        public abstract ServiceDescriptor ToDescriptor();
    }

    internal sealed class Binding<T> : Binding, IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly IKernel _kernel;
        private Type _implementation = typeof(T);
        private Func<IServiceProvider, object> _factory;
        private ServiceLifetime _lifetime = ServiceLifetime.Transient;

        public Binding(IKernel kernel) => _kernel = kernel;

        public IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T
        {
            _implementation = typeof(TImplementation);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
        {
            // One context made at bind time serves every call, where Ninject builds one per
            // activation.
            var context = new Context(_kernel);
            _factory = _ => method(context);
            return this;
        }

        public void InSingletonScope() => _lifetime = ServiceLifetime.Singleton;

        public override ServiceDescriptor ToDescriptor() => _factory != null
            ? new ServiceDescriptor(typeof(T), _factory, _lifetime)
            : new ServiceDescriptor(typeof(T), _implementation, _lifetime);
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }

    internal sealed class Context : IContext
    {
        public Context(IKernel kernel) => Kernel = kernel;
        public IKernel Kernel { get; }
    }
}

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T>
    {
        void InSingletonScope();
    }
}

namespace Ninject.Modules
{
    public abstract class NinjectModule : IDisposable
    {
        public IKernel Kernel { get; internal set; }

        public abstract void Load();

        protected IBindingToSyntax<T> Bind<T>() => Kernel.Bind<T>();

        public void Dispose()
        {
        }
    }
}
