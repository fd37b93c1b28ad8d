/*
 * Creates the WPF controls for an exchanger design session, backed by a COM form factory that is
 * created on the first request and then reused. Each public create call adds an assembly-resolve
 * hook for the length of the call, asks the provider for the application pointer of the given
 * object, and wraps that pointer. It then hands the application to the factory and caches the
 * factory's document before choosing a control by key or by screen subject. Create failures are
 * logged and turn into a null result. Dispose tells the factory how to shut down, based on the
 * last control key requested.
 */
using System;
using Unity;
using Belnelia.ExchangerDesign.Infrastructure;
using System.Windows;
using Microsoft.Practices.Composite.Logging;
using BelneLia.ActivationDashboard.Infrastructure.Contracts;
using System.IO;
using ATVInterfacesVB;
using System.Runtime.InteropServices;
using BelneLia.ActivationDashboard;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Threading;
using BelneLia.EDR.Integration;

namespace BelneLia.ExchangerDesign.UserInterface
{
    class ObjectFactory : IExchangerDesignFactory, IDisposable
    {
        private IUnityContainer _container;
        /// <summary>
        /// Created lazily by either DoCreate method and shared by every later call. Only the
        /// application assigned to it changes between calls.
        /// </summary>
        private IEDRFormFactory _factory;
        /// <summary>
        /// Copy of the factory's document, taken each time an application is assigned. The
        /// EDRDocument getter fills it lazily.
        /// </summary>
        private object _EDRDocument;
        /// <summary>
        /// Key from the most recent CreateUserControl call. Dispose uses it to pick the flag it
        /// passes to the factory.
        /// </summary>
        private string _controlKey = string.Empty;

        public ObjectFactory(IUnityContainer container)
        {
            _container = container;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Implementation of Dispose pattern.
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_factory != null)
                {
                    // When the last requested control was the progress screen, the factory is
                    // disposed with false, which matches what progressControl_Unloaded passes. Any
                    // other key, or none, passes true.
                    if (!string.IsNullOrEmpty(_controlKey) && _controlKey == "Progress")
                        _factory.Dispose(false);
                    else
                        _factory.Dispose(true);
                    // Cleared so that a second Dispose call skips the factory.
                    _factory = null;
                }
                _EDRDocument = null;
                _container = null;
            }
        }

        public Visualisation.CommonShell.ScreenSubject CreateScreenSubject(string header, string formKey, string objectType, string objectName, string objectKey, bool consoleMode)
        {
            return new EDRFormScreenSubject()
            {
                Header = header,
                FormKey = formKey,
                ObjectName = objectName,
                ObjectKey = objectKey,
                ObjectType = objectType,
                ConsoleMode = consoleMode,
                Program_mode = ""
            };
        }
        public Visualisation.CommonShell.ScreenSubject CreateScreenSubject(string header, string formKey, string objectType, string objectName, string objectKey, bool consoleMode, string program_mode)
        {
            return new EDRFormScreenSubject()
            {
                Header = header,
                FormKey = formKey,
                ObjectName = objectName,
                ObjectKey = objectKey,
                ObjectType = objectType,
                ConsoleMode = consoleMode,
                Program_mode = program_mode
            };
        }


        /// <summary>
        /// Returns null when anything fails, because the exception is caught here rather than
        /// passed to the caller.
        /// </summary>
        public FrameworkElement CreateUserControl(string controlKey, string objectType, string objectKey, bool runOnStartup)
        {
            _controlKey = controlKey;
            FrameworkElement edrFormControl = null;
            var domain = AppDomain.CurrentDomain;
            // Subscribed only while controls are built, so that dependent assemblies the runtime
            // cannot find are probed in the XEQ folder. It is removed afterwards even on failure,
            // since the catch above swallows every exception.
            domain.AssemblyResolve += new ResolveEventHandler(edr_AssemblyResolve);
            try
            {
                edrFormControl = DoCreateUserControl(controlKey, objectType, objectKey, runOnStartup);
            }
            catch (Exception ex)
            {
                //Log for a failed factory creation is done in DoCreateUserControl; later failures are logged here.
                if (_factory != null)
                    _container.Resolve<ILoggerFacade>().Log(ex.Message, Category.Exception, Priority.High);
            }
            domain.AssemblyResolve -= edr_AssemblyResolve;
            return edrFormControl;
        }
        private Assembly edr_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            string requestedAssemblyName = args.Name;
            if (args.Name.IndexOf(',') != -1)
            {
                requestedAssemblyName = args.Name.Substring(0, args.Name.IndexOf(','));
            }
            if (!string.IsNullOrEmpty(requestedAssemblyName))
            {
                var env = _container.Resolve<IEDRActivationParams>();
                string otherAssemblyPath = env.BJacTop() + "XEQ\\" + requestedAssemblyName + ".dll";
                if (File.Exists(otherAssemblyPath))
                {
                    try
                    {
                        return Assembly.LoadFrom(otherAssemblyPath);
                    }
                    catch (FileNotFoundException)
                    {
                        //do nothing
                    }
                }
            }
            // Null tells the runtime this handler could not supply the assembly, so normal load
            // failure follows.
            return null;
        }

        public FrameworkElement DoCreateUserControl(string controlKey, string objectType, string objectKey, bool runOnStartup)
        {

            // The factory is created only once. Later calls skip this block and only swap the
            // application.
            if (_factory == null)
            {
                try
                {
                    var exchProv = _container.Resolve<IExchangerDesignProvider>();
                    var vId = exchProv.CompatibleExchangerVersionString;
                    // The ProgID is "IntegratedEDR" followed by the provider's version string. If
                    // that ProgID is not registered, the type is null and CreateInstance throws
                    // into the catch below.
                    var factoryType = Type.GetTypeFromProgID("IntegratedEDR" + vId);
                    var formFactory = (IEDRFormFactory)Activator.CreateInstance(factoryType);
                    formFactory.Container = _container;
                    _factory = formFactory;

                }
                catch (Exception ex)
                {
                    //Log tracking does not work for some reason so we do our own.
                    _container.Resolve<ILoggerFacade>().Log(ex.Message, Category.Exception, Priority.High);
                    // The rethrow leaves _factory null, so the caller's catch, which logs only
                    // when a factory exists, does not log the same error twice.
                    throw;
                }
            }

            

            // Re-resolved on every call, so the factory always holds the application for the
            // latest object type and key. A zero pointer becomes a null application.
            var app = _container.Resolve<IExchangerDesignProvider>().GetATVInterface(objectType, objectKey);
            _factory.EDRApp = PtrToApp(app);
            _EDRDocument = _factory.EDRDocument;

            // The console is a browser screen built from its own subject in console mode, not a
            // form taken from the factory.
            if (controlKey == "Console")
            {
                var consoleSubject = new EDRFormScreenSubject()
                {
                    ConsoleMode=true,
                    FormKey = "Browser",
                    Header = "",
                    NavigationGroupKey = "",
                    ObjectKey = objectKey,
                    ObjectName = "",
                    ObjectType = objectType,
                };

                FrameworkElement consoleControl = EDRFormContentFactory.CreateScreen(_container, consoleSubject, null);
                // With runOnStartup set, the application's Run is started the first time the
                // control loads.
                if (runOnStartup && consoleControl != null)
                {
                    consoleControl.Loaded += new RoutedEventHandler(consoleCtrl_RunOnStartup);
                }
                // On unload, the browser screen is told that it has closed.
                if (consoleControl != null)
                    consoleControl.Unloaded += consoleScreen_Unloaded;
                return consoleControl;
            }
            else if (controlKey == "Progress")
            {
                // The progress control gets the same application and document as the factory. It
                // attaches its run handlers itself when it loads.
                var progressControl = _container.Resolve<SizingProgress>();
                progressControl.App = _factory.EDRApp;
                progressControl.EDRDocument = _factory.EDRDocument;
                // Unloading this control disposes the factory with false but keeps the reference,
                // so Dispose later still reaches it.
                progressControl.Unloaded += progressControl_Unloaded;
                return progressControl;
            }
            else
            {
                var control = _factory.GetForm(controlKey);
                if (control != null && runOnStartup)
                {
                    control.Loaded += new RoutedEventHandler(consoleCtrl_RunOnStartup);
                }
                return control;
            }
        }

        void consoleCtrl_RunOnStartup(object sender, RoutedEventArgs e)
        {
            var ctrl = sender as FrameworkElement;
            // Detached first, so a control that is loaded again does not start a second run.
            ctrl.Loaded -= consoleCtrl_RunOnStartup;
            //The "Run" here will have the effect of queuing up a "RunStarted" event when the dispatcher is complete.
            if (_factory.EDRApp!=null)
                _factory.EDRApp.Run();
        }

        void consoleScreen_Unloaded(object sender, RoutedEventArgs e)
        {

            var ctrl = sender as FrameworkElement;
            // One-shot handler: it detaches itself before notifying the screen.
            ctrl.Unloaded -= consoleScreen_Unloaded;
            (sender as EDRBrowserScreen).OnUserControlClosed();
            
        }
        void progressControl_Unloaded(object sender, RoutedEventArgs e)
        {
            var ctrl = sender as FrameworkElement;
            ctrl.Unloaded -= this.progressControl_Unloaded;
            // The factory may already have been cleared by Dispose before the control unloads.
            if(_factory != null)
                _factory.Dispose(false);
        }

        /// <summary>
        /// EDRDocument may not be valid IF the control has not been created!.
        /// </summary>
        public object EDRDocument
        {
            get
            {
                // Fills the cache on demand when no control has yet pulled the document, as long
                // as a factory exists. With no factory, null is returned.
                if (_EDRDocument == null && _factory != null)
                {
                    _EDRDocument = _factory.EDRDocument;
                }
                return _EDRDocument;
            }
        }


        /// <summary>
        /// Same flow as CreateUserControl, except that the form is chosen by a screen subject the
        /// caller supplies rather than by a key, and _controlKey is left unchanged.
        /// </summary>
        public FrameworkElement CreateEDRFormControl(object edrSuppliedScreenSubject, string objectType, string objectKey)
        {
            FrameworkElement edrFormControl = null;
            var domain = AppDomain.CurrentDomain;
            domain.AssemblyResolve += new ResolveEventHandler(edr_AssemblyResolve);
            try
            {
                edrFormControl = DoCreateEDRFormControl(edrSuppliedScreenSubject, objectType, objectKey);
            }
            catch (Exception ex)
            {
                //Log for a failed factory creation is done in DoCreateEDRFormControl; later failures are logged here.
                if (_factory != null)
                    _container.Resolve<ILoggerFacade>().Log(ex.Message, Category.Exception, Priority.High);
            }
            domain.AssemblyResolve -= edr_AssemblyResolve;
            return edrFormControl;
        }

        /// <summary>
        /// Assumes a factory already exists from an earlier Create call; with none, the call
        /// dereferences null and throws.
        /// </summary>
        public void RefreshAppAndEDRDocument(string objectType,string objectKey)
        {
            // Re-points the existing factory at the current application for the object, and
            // refreshes the cached document without building a control.
            var app = _container.Resolve<IExchangerDesignProvider>().GetATVInterface(objectType, objectKey);
            _factory.EDRApp = PtrToApp(app);
            _EDRDocument = _factory.EDRDocument;
        }

        public UserControl DoCreateEDRFormControl(object edrSuppliedScreenSubject, string objectType, string objectKey)
        {

            // Same lazy factory creation as DoCreateUserControl, with the same log-then-rethrow on
            // failure.
            if (_factory == null)
            {
                try
                {
                    var exchProv = _container.Resolve<IExchangerDesignProvider>();
                    var vId = exchProv.CompatibleExchangerVersionString;
                    var factoryType = Type.GetTypeFromProgID("IntegratedEDR" + vId);
                    var formFactory = (IEDRFormFactory)Activator.CreateInstance(factoryType);
                    formFactory.Container = _container;
                    _factory = formFactory;

                }
                catch (Exception ex)
                {
                    //Log tracking does not work for some reason so we do our own.
                    _container.Resolve<ILoggerFacade>().Log(ex.Message, Category.Exception, Priority.High);
                    throw;
                }
            }

            IntPtr app = _container.Resolve<IExchangerDesignProvider>().GetATVInterface(objectType, objectKey);
            _factory.EDRApp = PtrToApp(app);
            _EDRDocument = _factory.EDRDocument;
            // The factory maps the supplied subject object to its form. No startup run or unload
            // handlers are attached here.
            return _factory.GetFormForScreenSubject(edrSuppliedScreenSubject);
        }

        private IATVApp PtrToApp(IntPtr ptr)
        {
            // A zero pointer gives a null application. A non-IATVApp COM object also gives null,
            // through the 'as' cast.
            if (ptr != IntPtr.Zero)
            {
                return Marshal.GetObjectForIUnknown(ptr) as IATVApp;
            }
            return null;
        }



    }
}
