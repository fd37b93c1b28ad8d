// Stand-in for the exchanger design contracts and events that the host shares with the module
// (Belnelia.ExchangerDesign.Infrastructure[.Events]) and for the activation contract
// (BelneLia.ActivationDashboard.Infrastructure.Contracts): plain types with the members the
// module uses.
using System;
using System.Windows;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Belnelia.ExchangerDesign.Infrastructure
{
    /// <summary>Creates the module's screen subjects, forms and controls.</summary>
    public interface IExchangerDesignFactory : IDisposable
    {
        object EDRDocument { get; }

        ScreenSubject CreateScreenSubject(string header, string formKey, string objectType, string objectName, string objectKey, bool consoleMode);
        ScreenSubject CreateScreenSubject(string header, string formKey, string objectType, string objectName, string objectKey, bool consoleMode, string program_mode);
        FrameworkElement CreateUserControl(string controlKey, string objectType, string objectKey, bool runOnStartup);
        FrameworkElement CreateEDRFormControl(object edrSuppliedScreenSubject, string objectType, string objectKey);
    }

    /// <summary>The host's access to the engine.</summary>
    public interface IExchangerDesignProvider
    {
        /// <summary>The engine version the form factory's ProgID is built from.</summary>
        string CompatibleExchangerVersionString { get; }

        /// <summary>The IUnknown pointer of the engine application for the object, or IntPtr.Zero.</summary>
        IntPtr GetATVInterface(string objectType, string objectKey);
    }

    /// <summary>Told when a browser screen becomes, or stops being, the active one.</summary>
    public interface IEDRBrowserActiveChanged
    {
        void BrowserActive();
        void BrowserDeactived();
    }

    public static class EDRScreenFactoryKeys
    {
        public const string EDRFormContentFactoryKey = "EDRFormContent";
        public const string EDRBrowserFactoryKey = "EDRBrowser";
        public const string SimulatorRunStatusScreenFactory = "SimulatorRunStatus";
    }
}

namespace Belnelia.ExchangerDesign.Infrastructure.Events
{
    public class SizeCancelEvent : CompositePresentationEvent<SizeCancelEventArgs>
    {
    }

    public class SizeCancelEventArgs
    {
    }

    public class ConsoleEvent : CompositePresentationEvent<ConsoleEventArgs>
    {
    }

    public class ConsoleEventArgs
    {
        public string Event { get; set; }
        public string ObjectKey { get; set; }
        public bool InConsoleMode { get; set; }
    }

    public class DeletedEvent : CompositePresentationEvent<DeletedEventArgs>
    {
    }

    public class DeletedEventArgs
    {
        public string ObjectKey { get; set; }
    }

    public class RenameEvent : CompositePresentationEvent<RenameEventArgs>
    {
    }

    public class RenameEventArgs
    {
        public string OldKey { get; set; }
        public string NewKey { get; set; }
        public string OldName { get; set; }
        public string NewName { get; set; }
    }

    public class HysysCloseCaseChangedEvent : CompositePresentationEvent<HysysCloseCaseChangedArgs>
    {
    }

    public class HysysCloseCaseChangedArgs
    {
        public bool HysysCaseClosing { get; set; }
    }

    public class EngineUpdateEvent : CompositePresentationEvent<EngineUpdateEventArgs>
    {
    }

    public class EngineUpdateEventArgs
    {
        public string ObjectKey { get; set; }
        public string Action { get; set; }
    }
}

namespace BelneLia.ActivationDashboard.Infrastructure.Contracts
{
    /// <summary>The installation's activation parameters.</summary>
    public interface IEDRActivationParams
    {
        /// <summary>The engine's install folder, ending with a separator.</summary>
        string BJacTop();
    }
}
