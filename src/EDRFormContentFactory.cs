/*
 * Builds the document screen for a subject. A subject that is not an EDRFormScreenSubject goes
 * into the active EDRBrowserScreen when there is one. Otherwise a new EDRBrowserScreen is resolved
 * from the container. During that resolve, a temporary assembly-resolve hook loads missing
 * assemblies from an XEQ folder located through the activation parameters.
 */
using System;
using Unity;
using BelneLia.Visualisation.CommonShell;
using Infragistics.Windows.Ribbon;
using System.Reflection;
using System.IO;
using BelneLia.ActivationDashboard.Infrastructure.Contracts;

namespace BelneLia.ExchangerDesign.UserInterface
{
    public sealed class EDRFormContentFactory
    {
        public static ScreenContentControl CreateScreen(IUnityContainer container, ScreenSubject screenSubject, ScreenState screenState)
        {
            var shell = container.Resolve<IShellMainWindow>();
            var active = shell.ActiveDocumentScreen;
            // For example, with an EDRBrowserScreen active, a non-form subject replaces that
            // screen's content and the same screen is returned.
            if (active is EDRBrowserScreen activeBrowser && !(screenSubject is EDRFormScreenSubject))
            {
                activeBrowser.SetBrowserContent(screenSubject, screenState);
                return activeBrowser;
            }
            
            try
            {
                // The static container and the resolve hook are set only for the duration of the
                // Resolve, even when it throws. They let the engine's assemblies load from the
                // install folder.
                _container = container;
                AppDomain.CurrentDomain.AssemblyResolve += edr_AssemblyResolve;
                EDRBrowserScreen result;
                try
                {
                    result = container.Resolve<EDRBrowserScreen>();
                }
                finally
                {
                    AppDomain.CurrentDomain.AssemblyResolve -= edr_AssemblyResolve;
                    _container = null;
                }
                result.InitializeScreen(container, screenSubject, screenState);
                // When restoring a saved layout and no app could be attached, null is returned so
                // that screen is not restored. Any exception during creation also yields null.
                if (screenState != null && screenState.IsRestoreFromSavedLayout && result.App == null)
                    return null;

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Set only while the Resolve in CreateScreen runs, because edr_AssemblyResolve reads it.
        /// </summary>
        private static IUnityContainer _container = null;
        
        /// <summary>
        /// Keeps the simple name before the first comma, so "Foo, Version=..." becomes "Foo", and
        /// looks for Foo.dll in the XEQ folder under BJacTop(). The path is built by plain
        /// concatenation with no separator added after BJacTop(). Returning null leaves the load to
        /// fail as usual.
        /// </summary>
        static Assembly edr_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            String name = args.Name;

            if (args.Name.IndexOf(',') != -1)
            {
                name = args.Name.Substring(0, args.Name.IndexOf(','));
            }
            if(!String.IsNullOrEmpty(name))
            {
                var p = _container.Resolve<IEDRActivationParams>();
                string path = p.BJacTop() + "XEQ\\" + name + ".dll";
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        return System.Reflection.Assembly.LoadFrom(path);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                    }
                }
            }
            return null;
        }
    }
}
