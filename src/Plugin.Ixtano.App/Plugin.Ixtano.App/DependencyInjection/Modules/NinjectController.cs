/*
 * Owns a Ninject kernel built from a single module. Callers can rebuild the kernel from the
 * constructor's module or replace it with one built from another module, and the previous kernel
 * is disposed first each time.
 */
using Ninject;
using Ninject.Modules;
using System;

namespace Plugin.Ixtano.App.DependencyInjection.Modules
{
	public class NinjectController : IDisposable
	{
		private readonly NinjectModule Module;

		public IKernel Kernel { get; private set; }

		public NinjectController(NinjectModule module)
		{
			Module = module;

			ResetModule();
		}

		public void ResetModule()
		{	
			Kernel?.Dispose();
			Kernel = new StandardKernel(new NinjectModule[] { Module });
		}

		/// <summary>
		/// The stored module is left unchanged, so a later ResetModule goes back to the
		/// constructor's module.
		/// </summary>
		public void SetModule(NinjectModule ninjectModule)
		{
			Kernel?.Dispose();
			Kernel = new StandardKernel(new NinjectModule[] { ninjectModule });
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Kernel?.Dispose();
				Module?.Dispose();
			}
		}

		/// <summary>
		/// Passing false releases nothing, so the kernel and module are freed only through
		/// Dispose().
		/// </summary>
		~NinjectController()
		{
			Dispose(false);
		}
	}
}
