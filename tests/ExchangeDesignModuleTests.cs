/*
 * Builds an empty assembly file in a fresh temporary install folder, then checks that the module's
 * private assembly-resolve handler, attached by hand, loads that file when the runtime asks for
 * the assembly by its full name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using BelneLia.ActivationDashboard.Infrastructure.Contracts;
using BelneLia.Visualisation.CommonShell;
using Unity;
using Xunit;

namespace BelneLia.ExchangerDesign.UserInterface.Tests
{
    public class ExchangeDesignModuleTests
    {
        // Initialize also registers the screen factories, whose types load WPF, which does not
        // run here; so the resolver is attached to the domain the way Initialize attaches it.
        [Fact]
        public void ModuleResolvesAnEngineAssemblyFromTheInstallFolder()
        {
            // The folder is unique per run and ends with a separator, as ActivationParams keeps
            // it, so the expected path is the folder joined directly to the file name.
            string top = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(top);
            // The random name means the runtime's usual probing cannot find the assembly, so the
            // resolve event fires, and the set version becomes part of the full name asked for.
            var name = new AssemblyName("EngineAssembly" + Guid.NewGuid().ToString("N")) { Version = new Version(1, 2, 3, 4) };
            var builder = new PersistedAssemblyBuilder(name, typeof(object).Assembly);
            builder.DefineDynamicModule(name.Name);
            builder.Save(top + name.Name + ".dll");

            var container = new UnityContainer();
            container.RegisterInstance<IEDRActivationParams>(new ActivationParams(top));
            var module = new ExchangeDesignModule(container, new ScreenFactoryCatalog());
            // The handler is bound to this module instance, whose container holds the activation
            // parameters naming the install folder.
            var handler = (ResolveEventHandler)Delegate.CreateDelegate(typeof(ResolveEventHandler), module,
                typeof(ExchangeDesignModule).GetMethod("ExchangeDesignModule_AssemblyResolve", BindingFlags.NonPublic | BindingFlags.Instance));
            AppDomain.CurrentDomain.AssemblyResolve += handler;
            try
            {
                // Comparing Location proves the assembly was loaded from the file saved in the
                // install folder.
                Assembly loaded = Assembly.Load(name.FullName);
                Assert.Equal(top + name.Name + ".dll", loaded.Location);
            }
            finally
            {
                // Removed in finally so that later loads in the same process no longer pass
                // through this module, even when the assertion fails.
                AppDomain.CurrentDomain.AssemblyResolve -= handler;
            }
        }
    }
}
