// The example host: does the shell's part for the module and no more. It runs only on Windows,
// with the engine installed and registered.
using System;
using System.Windows;
using BelneLia.ActivationDashboard.Infrastructure.Contracts;
using Belnelia.ExchangerDesign.Infrastructure;
using BelneLia.ExchangerDesign.UserInterface;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Unity;

namespace ExampleHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // The fifth argument picks the form. For example, with three arguments (folder,
            // version, object key) the length is 3, so form is "Browser" and objectType below is
            // "Tasc".
            string form = args.Length > 4 ? args[4] : "Browser";
            // Fewer than three arguments, or a form other than the three exact, case-sensitive
            // names, ends with exit code 2; "browser" is refused.
            if (args.Length < 3 || (form != "Browser" && form != "Console" && form != "Progress"))
            {
                Console.Error.WriteLine("usage: ExampleHost <engine install folder> <engine version> <object key> [object type, Tasc by default] [Browser (the default), Console or Progress]");
                return 2;
            }
            string objectType = args.Length > 3 ? args[3] : "Tasc";

            // Created before anything else, so Application.Current exists for code that dispatches
            // through it, such as DelegateCommand.RaiseCanExecuteChanged.
            var application = new Application();
            var window = new CommonShellWindow { Width = 1200, Height = 800 };
            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // The window is registered under both shell interfaces, so each resolves to this same
            // instance.
            container.RegisterInstance<IShellMainWindow>(window);
            container.RegisterInstance<IShellApplication>(window);
            container.RegisterInstance<ILoggerFacade>(new ConsoleLogger());
            // args[0] is the engine install folder; ActivationParams appends a separator when it
            // lacks one.
            container.RegisterInstance<IEDRActivationParams>(new ActivationParams(args[0]));
            container.RegisterInstance<IExchangerDesignProvider>(new ExchangerDesignProvider(args[1]));

            var catalog = new ScreenFactoryCatalog();
            // Initialize fills the catalog that GetScreenFactory reads below; a key it did not
            // register makes the dictionary lookup throw.
            new ExchangeDesignModule(container, catalog).Initialize();

            if (form == "Console")
            {
                // Not disposed while its control is shown: the control's Loaded and Unloaded
                // handlers use it.
                var consoleFactory = container.Resolve<IExchangerDesignFactory>();
                // args[2] is the object key; true is passed as runOnStartup.
                var control = consoleFactory.CreateUserControl("Console", objectType, args[2], true);
                if (control == null)
                {
                    Console.Error.WriteLine("The console could not be created.");
                    return 1;
                }
                window.Content = control;
                // Run blocks until the window closes, and its result becomes the process exit
                // code.
                return application.Run(window);
            }

            ScreenSubject subject;
            // Unlike the console path, this factory is disposed as soon as the subject exists.
            using (var factory = container.Resolve<IExchangerDesignFactory>())
            {
                // The object key serves as header, object name and object key alike; false is
                // consoleMode.
                subject = factory.CreateScreenSubject(args[2], form, objectType, args[2], args[2], false);
            }
            // Progress uses the form content factory; Browser uses the browser factory.
            string factoryKey = form == "Progress" ? EDRScreenFactoryKeys.EDRFormContentFactoryKey : EDRScreenFactoryKeys.EDRBrowserFactoryKey;
            var screen = catalog.GetScreenFactory(factoryKey).CreateScreen(container, subject, null);
            if (screen == null)
            {
                Console.Error.WriteLine("The " + form + " screen could not be created.");
                return 1;
            }
            // ShowScreen binds the ribbon bar to the screen's ContextualRibbons, so ribbons the
            // screen adds afterwards appear.
            window.ShowScreen(screen);
            // The host's part for the browser that has become active: it builds its ribbon.
            (screen as IEDRBrowserActiveChanged)?.BrowserActive();
            return application.Run(window);
        }
    }
}
