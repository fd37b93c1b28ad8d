// Stand-in for the heat-exchanger engine's COM interfaces (ATVInterfacesVB and
// BelneLia.EDR.Integration): the engine is not rebuilt here, so these are interfaces and enums
// only, with the members the module calls. The engine's VB-style accessors are plain methods.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace ATVInterfacesVB
{
    /// <summary>One exchanger application of the engine.</summary>
    public interface IATVApp
    {
        delegate void RunStartedEventHandler();
        delegate void RunFinishedEventHandler();
        delegate void NewRunMessageEventHandler(string newMessage);
        delegate void SignalSimulatorInputChangedEventHandler();
        delegate void SignalSubCleanUpStartedEventHandler();

        event RunStartedEventHandler RunStarted;
        event RunFinishedEventHandler RunFinished;
        event NewRunMessageEventHandler NewRunMessage;
        event SignalSimulatorInputChangedEventHandler SignalSimulatorInputChanged;
        event SignalSubCleanUpStartedEventHandler SignalSubCleanUpStarted;

        string Name { get; }
        object ATVService { get; }
        IATVEngine Engine { get; }
        bool IsSelectedForOpen { get; set; }
        bool IsConnectedToSimulators { get; set; }
        bool IsDestroyed { get; }
        int UomSet { get; }
        int ResultStatus { get; }
        IATVScalars Scalars { get; }
        IATVArrays Arrays { get; }
        IATVScalars ResultScalars { get; }
        IATVArrays ResultArrays { get; }

        int Run();
        void UpdatePrevious(IATVApp app);
        void UpdateControlsInScalars(IATVScalars scalars);
        void UpdateControlsInArrays(IATVArrays arrays);
        void AsyncCheckData(bool showMessages);
    }

    public interface IATVEngine
    {
        void Stop(int reason);
    }

    /// <summary>The engine service that holds the open applications.</summary>
    public interface IATVService
    {
        IDictionary<string, IATVApp> Apps { get; }
        int StartUpMode { get; }

        void UpdateApp(ref object app);
        int GetExecErrorNum();
    }

    public interface IATVScalar
    {
        bool Enabled { get; set; }
        object ValuePureSI { get; }

        void set_Value(string units, object value);
    }

    public interface IATVScalars
    {
        int Count { get; }
        IATVScalar this[string key] { get; }

        bool Contains(string key);
    }

    public interface IATVArray
    {
        string get_Text(short index);
        string get_szValues(short index);
    }

    public interface IATVArrays
    {
        int Count { get; }
        IATVArray this[string key] { get; }
    }

    /// <summary>The simulator the engine service was started from.</summary>
    public enum ModesOptions
    {
        modeAPLUS,
        modeHYSYS
    }

    public enum ATVTasc_ProgMode
    {
        atvTascProgModeDesign,
        atvTascProgModeRating,
        atvTascProgModeSimulation
    }
}

namespace BelneLia.EDR.Integration
{
    using ATVInterfacesVB;

    /// <summary>The engine's factory of forms for one application.</summary>
    public interface IEDRFormFactory
    {
        IUnityContainer Container { get; set; }
        IATVApp EDRApp { get; set; }
        object EDRDocument { get; }

        FrameworkElement GetForm(string formKey);
        UserControl GetFormForScreenSubject(object screenSubject);
        void Dispose(bool disposing);
    }
}
