/*
 * Registers this module's services and screens, and lets the process load assemblies from a folder
 * supplied at run time. Initialize maps IExchangerDesignFactory to ObjectFactory in the Unity
 * container, registers one screen-creation delegate under two factory keys, and attaches two
 * handlers to the current AppDomain's assembly-resolve events. When the runtime cannot find an
 * assembly, a handler resolves IEDRActivationParams from the container, reads the folder from
 * BJacTop(), and tries to load "<simple name>.dll" from it. Each handler records requested names
 * in its own static list, so any given name is attempted at most once per process.
 */
using Microsoft.Practices.Composite.Modularity;
using Unity;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows;
using BelneLia.Visualisation.CommonShell;
using Belnelia.ExchangerDesign.Infrastructure;
using BelneLia.ActivationDashboard.Infrastructure.Contracts;


namespace BelneLia.ExchangerDesign.UserInterface
{
    /// <summary>
    /// The exchanger design module class.
    /// </summary>
    [Module(ModuleName = ModuleName)]
    public class ExchangeDesignModule : IModule
    {
        /// <summary>
        /// The module name constant
        /// </summary>
        public const string ModuleName = "BelneLia.ExchangerDesign.UserInterface.Module";


        /// <summary>
        /// The unityContainer instance
        /// </summary>
        private readonly IUnityContainer _unityContainer;

        /// <summary>
        /// The screenFactoryCatalog instance
        /// </summary>
        private IScreenFactoryCatalog _screenFactoryCatalog;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeDesignModule"/> class.
        /// </summary>
        /// <param name="unityContainer">The unity container.</param>
        /// <param name="screenFactoryCatalog">The screen factory catalog.</param>
        public ExchangeDesignModule(IUnityContainer unityContainer,
            IScreenFactoryCatalog screenFactoryCatalog)
        {
            // Both dependencies are checked here, so a null argument fails at construction instead
            // of later inside Initialize.
            if (unityContainer == null)
            {
                throw new ArgumentNullException("unityContainer");
            }

            if (screenFactoryCatalog == null)
            {
                throw new ArgumentNullException("screenFactoryCatalog");
            }

            _unityContainer = unityContainer;
            _screenFactoryCatalog = screenFactoryCatalog;
        }
        #endregion // Constructor
        #region IModule members

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {

            // With no lifetime manager given, Unity's default is transient, so each resolve of
            // IExchangerDesignFactory from this container builds a new ObjectFactory.
            this._unityContainer.RegisterType<IExchangerDesignFactory, ObjectFactory>();

            this._screenFactoryCatalog.RegisterScreenFactory(new DelegateScreenFactory(EDRScreenFactoryKeys.EDRFormContentFactoryKey,
              EDRFormContentFactory.CreateScreen));

            // Both the form-content key and the browser key map to the same
            // EDRFormContentFactory.CreateScreen delegate, so either key produces a screen built
            // the same way.
            this._screenFactoryCatalog.RegisterScreenFactory(new DelegateScreenFactory(EDRScreenFactoryKeys.EDRBrowserFactoryKey, EDRFormContentFactory.CreateScreen));

            // These events belong to the whole AppDomain, so the handlers fire for any assembly
            // the runtime fails to locate, not only for this module's assemblies.
            AppDomain.CurrentDomain.AssemblyResolve += ExchangeDesignModule_AssemblyResolve;
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += ExchangeDesignModule_ReflectionOnlyAssemblyResolve;
        }

        /// <summary>
        /// Full requested names already handled by the reflection-only resolver; being static, the
        /// list is shared by all instances and lasts for the process.
        /// </summary>
        static List<string> triedReflect= new List<string>();

        Assembly ExchangeDesignModule_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Activation parameters are resolved on every call, so the folder is whatever the
            // container supplies at the moment of the failed load.
            IEDRActivationParams activationData = this._unityContainer.Resolve<IEDRActivationParams>();

            // With no folder configured, the handler returns null and the load continues to fail
            // as it would have without this handler.
            if (string.IsNullOrEmpty(activationData.BJacTop()))
            {
                return null;
            }

            String assemblyName = args.Name;

 
            // The full display name is recorded before any load attempt, so a repeated or nested
            // request for the same name returns null at once instead of trying again.
            if (triedReflect.Contains(assemblyName))
            {
                return null;
            }
            triedReflect.Add(assemblyName);

            if (args.Name.IndexOf(',') != -1)
            {
                assemblyName = args.Name.Substring(0, args.Name.IndexOf(','));
            }

            if (!string.IsNullOrEmpty(assemblyName))
            {
                string path = Path.Combine(activationData.BJacTop(), assemblyName + ".dll");
                if (File.Exists(path))
                {
                    try
                    {
                        // A FileNotFoundException raised by the load is swallowed and the method
                        // falls through to null; other exceptions propagate.
                        return Assembly.LoadFrom(path);
                    }
                    catch (FileNotFoundException)
                    {
                    }
                }
            }
    

            return null;
        }

        /// <summary>
        /// A separate list from triedReflect, so a name already attempted for a reflection-only
        /// load can still be attempted once for a normal load.
        /// </summary>
        private static List<string> tried = new List<string>();
        /// <summary>
        /// Follows the same steps as the reflection-only handler: folder check, one attempt per
        /// full name, trim to the simple name, then load from BJacTop() if the file exists.
        /// </summary>
        Assembly ExchangeDesignModule_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            IEDRActivationParams activationData = this._unityContainer.Resolve<IEDRActivationParams>();

            if (string.IsNullOrEmpty(activationData.BJacTop()))
            {
                return null;
            }

            String assemblyName = args.Name;

 
            if (tried.Contains(assemblyName))
            {
                return null;
            }
            tried.Add(assemblyName);

            if (args.Name.IndexOf(',') != -1)
            {
                assemblyName = args.Name.Substring(0, args.Name.IndexOf(','));
            }

            if (!string.IsNullOrEmpty(assemblyName))
            {
                string path = Path.Combine(activationData.BJacTop(), assemblyName + ".dll");
                if (File.Exists(path))
                {
                    try
                    {
                        return Assembly.LoadFrom(path);
                    }
                    catch (FileNotFoundException)
                    {
                    }
                }
            }
    

            return null;
        }
        #endregion
    }
}
