using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.ComponentModel;
using ATVInterfacesVB;
using BelneLia.Visualisation.CommonShell;
using System.Threading;
using BelneLia.ActivationDashboard.Infrastructure.Contracts;
using Unity;
using Microsoft.Practices.Composite.Logging;
using Belnelia.ExchangerDesign.Infrastructure.Events;
using Microsoft.Practices.Composite.Events;
using BelneLia.ExchangerDesign.UserInterface.Properties;
using System.Windows.Threading;
using System.ComponentModel.Design;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Resources;
using System.Globalization;
using System.Windows.Markup;
using Infragistics.Windows.OutlookBar;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Documents;
using Infragistics.Windows.Ribbon;
using Microsoft.Practices.Composite.Presentation.Events;

namespace BelneLia.ExchangerDesign.UserInterface
{
	public partial class SizingProgress : UserControl
	{
		private IUnityContainer UnityContainer
		{
		    get; set;
		}
        public ATVInterfacesVB.IATVApp App { get; set; }
        public object EDRDocument { get; set; }
        public bool UserCancelledProgress { get; set; }
		private bool _isInteractiveSizing = true;
		private BackgroundWorker worker;
		private Thread workerThread;
		public bool IsInteractiveSizing
		{
			get { return _isInteractiveSizing; }
			set { _isInteractiveSizing = value; }
		}

		private int near;
		private int ok;
		private int designs;
		/// <summary>
		/// Null means no RunStarted or RunFinished has been seen yet, which IsRunning and the
		/// unload logic treat as still running.
		/// </summary>
		private bool? _isRunning;
        public bool IsRunning { get { return _isRunning.GetValueOrDefault(true); } }

        public SizingProgress(IUnityContainer container)
        {
            UnityContainer = container;
            InitializeComponent();
            // Starts true and is cleared only when RunFinished closes the window, so any other way
            // of closing counts as a user cancel.
            UserCancelledProgress = true;
            
            //TATR #127 - 06/09/2011 - This event handler is a fix for TASC/ACOL sizing completing but no callback event
            //is fired. The symptom of this when run in ATV mode is that the Control that was containing the sizing
            //progress control appears blank. TATR still unresolved.
            this.Loaded += new RoutedEventHandler(SizingProgress_Loaded);
            this.Unloaded += new RoutedEventHandler(SizingProgress_Unloaded);
        }


        private void SizingProgress_Unloaded(object sender, RoutedEventArgs e) {

            this.Unloaded -= SizingProgress_Unloaded;
            // Serialises with App_RunFinished so a finishing run and an unload cannot both tear
            // down the worker.
            lock (this)
            {
                // Without an application object Loaded started no run, so there is nothing to cancel.
                if (App != null && _isRunning.GetValueOrDefault(true)) //Cancel the run if it is still happening
                {
                    //This event ensures that Equipment Search panel is closed.
                    UnityContainer.Resolve<IEventAggregator>().GetEvent<SizeCancelEvent>().Publish(new SizeCancelEventArgs());

                    App.RunStarted -= App_RunStarted;
                    App.RunFinished -= App_RunFinished;
                    App.NewRunMessage -= App_NewRunMessage;
                    _isRunning = false;
                    worker.DoWork -= worker_DoWork;
                    worker.CancelAsync();
                    // The worker's ThreadAbortException handler resets the abort, and its finally
                    // block sets workerThread to null, which ends the spin below. No thread is
                    // recorded before the worker starts or once it has returned.
                    this.workerThread?.Abort();

                    // Wait until the worker thread has really aborted.  We wait on
                    // this until workerThread gets set to NULL by the worker.
                    while(workerThread!=null)
                        Thread.Sleep(0);
                }
                else if(App != null)
                {
                    App.RunStarted -= App_RunStarted;
                    App.RunFinished -= App_RunFinished;
                    App.NewRunMessage -= App_NewRunMessage;
                }
                // Dropped after unsubscribing so no late engine callback reaches a discarded
                // panel.
                App = null;
                EDRDocument = null;
                if (worker != null)
                {
                    worker.Dispose();
                    worker = null;
                }
            }
        }

        private void SizingProgress_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= SizingProgress_Loaded;
            // Without an application object nothing is hooked and no run starts; the panel just
            // shows its indeterminate bar.
            if (App != null)
            {
                App.RunStarted += App_RunStarted;
                App.RunFinished += App_RunFinished;
                App.NewRunMessage += App_NewRunMessage;


                //Obviously we would want the UI to still be alive while sizing so
                //we use a background worker--and we had to do this as only the startup
                //thread (UI) can interract with UI elements directly.
                worker = new BackgroundWorker()
                {
                    WorkerSupportsCancellation = true
                };
                worker.DoWork += worker_DoWork;

                worker.RunWorkerAsync();

            }

        }


        void worker_DoWork(object sender, DoWorkEventArgs dwe)
        {
            // Recorded so an unload can abort this thread while App.Run is blocking.
            workerThread = Thread.CurrentThread;
            try
            {
                //For progress we have to update the 'Previous' array with the new values.
                UpdatePrevious(App);

                // Run blocks on this worker thread for the whole sizing; a return of 1012 is
                // handled as a user interrupt, and any other return leaves completion to
                // RunFinished.
                if (App.Run() == 1012) // means UserInterrupt
                {
                    // This is required for when Run has been interrupted by user.
                    _isRunning = false;

                    Dispatcher.BeginInvoke(new Action(delegate()
                    {
                        //still tidy up even though close button will not be active.
                        progress.IsIndeterminate = false;
                        Window window = Infragistics.Windows.Utilities.GetAncestorFromType(this, typeof(Window), true) as Window;
                        if (window != null)
                            window.Close();
                    }));
                }
            }


            catch (ThreadAbortException)
            {
                //Interrupt if the user cancels, but do not let the ThreadAbortException to
                //propagate further, with no handler can cause the application to crash.
                Thread.ResetAbort();
                dwe.Cancel = true;
            }
            finally
            {
                // Reached after normal return, abort or any other failure, and releases the
                // wait loop in SizingProgress_Unloaded.
                workerThread = null;
            }
        }

		private void App_NewRunMessage(string newMessage)
		{
			Dispatcher.BeginInvoke(new Action<string>(delegate(string msg)
			{

                // Each message is split on single spaces; more than ten numeric tokens count as
                // one candidate design, and each "near" or "OK" token adds to its tally. Example:
                // a line with twelve numbers and "OK" raises designs and ok by one each.
                string[] vals = msg.Split(new char[] { ' ' });
                int valcount = 0;
                foreach (string v in vals)
                {
                    double number;
                    // Invariant culture keeps tokens such as "1.5" numeric under any UI locale.
                    if (v.Trim() != "" && double.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                        valcount++;
                    else
                    {
                        if (v == "near")
                            near++;
                        else if (v == "OK")
                            ok++;
                    }
                }
                if (valcount > 10)
                    designs++;
                string status;

                if (near == 0 && ok == 0)
                    status = String.Format(Properties.Resources.NoGoodDesigns, designs);
                else
                    status = String.Format(Properties.Resources.HasGoodDesigns, designs, near, ok);

                statusText.Text = status;

                // Compared in lower case; either phrase stops the bar at full, and "successfully
                // completed" wins over the near/OK summary.
                if (msg.ToLower().Contains("no more input datasets") || msg.ToLower().Contains("-- successfully completed"))
                {
                    progress.IsIndeterminate = false;
                    progress.Value = progress.Maximum;
                    if (msg.ToLower().Contains("-- successfully completed"))
                        statusText.Text = Properties.Resources.SizingCompletedSuccessfully;
                    else if (near == 0 && ok == 0)
                        statusText.Text = Properties.Resources.SizingCompletedNoDesigns;
                    else
                        statusText.Text = String.Format(Properties.Resources.SizingCompleted, near, ok);
                }
			}),newMessage);
		}

        /// <summary>
        /// Calls the static ConsoleHelper.UpdatePrevious in the Common module assembly loaded from
        /// the XEQ folder so progress is measured against current values.
        /// </summary>
        private void UpdatePrevious(IATVApp pApp)
        {
            string asmName = "BelneLia.EDR.Modules.Common";
            var env = UnityContainer.Resolve<IEDRActivationParams>();
            var bjTop = env.BJacTop();
            var commonAssembly = Assembly.LoadFrom(bjTop + "\\XEQ\\" + asmName + ".dll");
            var helperType = commonAssembly.GetType("BelneLia.EDR.Modules.Common.ConsoleHelper");

            helperType.InvokeMember("UpdatePrevious", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, new object[] { pApp });
        }

        private void App_RunFinished()
		{
			lock(this)
			{
                // Ignores RunFinished once the run has been marked stopped by interrupt, unload or
                // a previous finish, so teardown and window close happen at most once.
                if (!_isRunning.GetValueOrDefault(true))
                    return;
                if (worker != null)
                {
                    worker.DoWork -= worker_DoWork;
                    worker.Dispose();
                    worker = null;
                }
                _isRunning = false;
			}

            //This comes from a background thread so have to marshall the call to UI.
            Dispatcher.BeginInvoke(new Action(delegate()
            {
                // An unload that ran before this delegate has already released the application.
                if (App == null)
                    return;

                // We should only do this here if the solver completes successfully. If the solver is left and the user has "SetUp()" to stop the solver we get here
                // first. If we do the Update the _App will get changed and the user will have to go through the process of choosing setup for a second time.
                App.UpdateControlsInScalars(App.Scalars);
                    App.UpdateControlsInArrays(App.Arrays);
                    Window ancestorWindow;
                    if (App.Name.Equals("Tasc"))
                    {
                        var scalarItemNum = App.ResultScalars["OptPathItemNum"];
                        short itemNum = 0;
                        // OptPathItemNum selects the row of the result arrays to inspect; a
                        // missing or non-Int16 value skips the near-design messages.
                        if (scalarItemNum != null && Int16.TryParse(scalarItemNum.ValuePureSI.ToString(), out itemNum))
                        {
                            string designStatus = App.ResultArrays["arDesignStatus"].get_szValues(itemNum);
                            if (!string.IsNullOrWhiteSpace(designStatus))
                            {
                                // A design status of "0" shows the near-fail message and "1" the
                                // near message; other values show nothing.
                                if (designStatus == "0")
                                {
                                    MessageBox.Show(Properties.Resources.SizingNearFailMessage, Properties.Resources.btn_RunStatus, MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                else if (designStatus == "1")
                                {
                                    MessageBox.Show(Properties.Resources.SizingNearMessage, Properties.Resources.btn_RunStatus, MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                        }
                    }
                    else if (App.Name.Equals("Acol"))
                    {
                        var scalarItemNum = App.ResultScalars["OptPathItemNum"];
                        short itemNum = 0;
                        if (scalarItemNum != null && Int16.TryParse(scalarItemNum.ValuePureSI.ToString(), out itemNum))
                        {
                            string areaRatio = App.ResultArrays["arAreaRatio"].get_Text(itemNum);
                            string dpRatioTS = App.ResultArrays["arDpRatioTS"].get_Text(itemNum);
                            string dpRatioOT = App.ResultArrays["arDpRatioOT"].get_Text(itemNum);
                            // Any of the three ratio cells equal to " *", leading space included,
                            // marks the design as near.
                            if (!string.IsNullOrEmpty(areaRatio) && areaRatio.Equals(" *") ||
                                (!string.IsNullOrEmpty(dpRatioTS) && dpRatioTS.Equals(" *")) ||
                                (!string.IsNullOrEmpty(dpRatioOT) && dpRatioOT.Equals(" *")))
                            {
                                MessageBox.Show(Properties.Resources.SizingNearMessage, Properties.Resources.btn_RunStatus, MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                    }

                    // Only non-interactive sizing with ResultStatus 1 pushes the updated
                    // application back through the ATV service.
                    if (!_isInteractiveSizing && (App.ResultStatus == 1))
                    {
                        object app = App;
                        ((IATVService)App.ATVService).UpdateApp(ref app);
                    }

                    if (EDRDocument != null)
                    {
                        try
                        {
                            // Late-bound call to OnSizingCompleted with the application name; any
                            // exception is swallowed.
                            EDRDocument.GetType().InvokeMember("OnSizingCompleted", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, EDRDocument, new object[] { App.Name }); //ignore any error in EDR.
                        }
                        catch (Exception)
                        {
                            //There was an "AmbiguousMatchException" thrown in the EDRDocument by reflection in the COM+ when the friendly was same as property, we changed the property in EDR.
                            //But we still want it just in case EDR throws an exception Dev may not discover this otherwise.
                        }

                    }

                    //In case of Process Data Search flag won't get changed due to change view
                    progress.IsIndeterminate = false;
                    ancestorWindow = Infragistics.Windows.Utilities.GetAncestorFromType(this, typeof(Window), true) as Window;
                    if (ancestorWindow != null)
                    {
                        // Cleared before Close so that whoever handles the window closing sees a
                        // completed run rather than a cancel.
                        UserCancelledProgress = false;
                        ancestorWindow.Close();
                    }
            }));
			
		}

		private void App_RunStarted()
		{
            lock (this)
            {
                // Under the same lock as the finish and unload paths so the running flag changes
                // atomically with their checks.
                _isRunning = true;
            }

			Dispatcher.BeginInvoke(new Action(delegate()
			{
				statusText.Text = Properties.Resources.RunStarted;
			}));

		}


	}
}
