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
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: ExampleHost <engine install folder> <engine version> <object key> [object type, Tasc by default]");
                return 2;
            }

            var application = new Application();
            var window = new CommonShellWindow { Width = 1200, Height = 800 };
            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IShellMainWindow>(window);
            container.RegisterInstance<IShellApplication>(window);
            container.RegisterInstance<ILoggerFacade>(new ConsoleLogger());
            container.RegisterInstance<IEDRActivationParams>(new ActivationParams(args[0]));
            container.RegisterInstance<IExchangerDesignProvider>(new ExchangerDesignProvider(args[1]));

            var catalog = new ScreenFactoryCatalog();
            new ExchangeDesignModule(container, catalog).Initialize();

            ScreenSubject subject;
            using (var factory = container.Resolve<IExchangerDesignFactory>())
            {
                subject = factory.CreateScreenSubject(args[2], "Browser", args.Length > 3 ? args[3] : "Tasc", args[2], args[2], false);
            }
            var screen = catalog.GetScreenFactory(EDRScreenFactoryKeys.EDRBrowserFactoryKey).CreateScreen(container, subject, null);
            if (screen == null)
            {
                Console.Error.WriteLine("The browser screen could not be created.");
                return 1;
            }
            window.ShowScreen(screen);
            return application.Run(window);
        }
    }
}
