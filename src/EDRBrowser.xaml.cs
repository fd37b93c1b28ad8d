/*
 * Hosts a navigation tree and a content area around a COM app object obtained through the Key
 * property, and turns its commands into ConsoleEvent messages on the event aggregator. Setting Key
 * resolves the app pointer and hooks its run events. RunStarted and RunFinished flip a shared
 * running flag that blocks mouse and keyboard input and disables every command. A finished run
 * also steers the tree to the results form. SetBrowserTree and SetBrowserContent fill the two
 * areas, and OnClosed undoes the subscriptions and empties both.
 */
using ATVInterfacesVB;
using Infragistics.Windows.Ribbon;
using Infragistics.Windows.OutlookBar;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using BelneLia.Visualisation.CommonShell;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Belnelia.ExchangerDesign.Infrastructure;
using Belnelia.ExchangerDesign.Infrastructure.Events;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using BelneLia.ExchangerDesign.UserInterface.Properties;
using System.Reflection;
using System.Linq.Expressions;

namespace BelneLia.ExchangerDesign.UserInterface
{
    /// <summary>
    /// Interaction logic for EDRBrowser.xaml
    /// </summary>
    public partial class EDRBrowser : UserControl
    {
        private IATVApp _app;
        /// <summary>
        /// True between RunStarted and RunFinished, or until a SizeCancelEvent arrives. The preview
        /// input overrides and every CanExecute method read it.
        /// </summary>
        private bool _appIsRunning;

        private string _key;

        /// <summary>
        /// The one element currently shown in _contentGrid; SetBrowserContent swaps it and OnClosed
        /// clears it.
        /// </summary>
        private FrameworkElement _currentContent;
        /// <summary>
        /// The view passed to SetBrowserTree; navigation and teardown read its view model through
        /// TreeNavigatorView.
        /// </summary>
        private FrameworkElement _navview;


        /// <summary>
        /// The container must be assigned before the subscription below, because the event
        /// aggregator is resolved from it; OnClosed removes the same OnSizeCancel subscription.
        /// </summary>
        public EDRBrowser(IUnityContainer container)
        {
            UnityContainer = container;

            InitializeComponent();
            this.UnityContainer.Resolve<IEventAggregator>().GetEvent<SizeCancelEvent>().Subscribe(this.OnSizeCancel);
            this.ConsoleMode = false;
        }

        public IUnityContainer UnityContainer
        {
            get;
            set;
        }

        /// <summary>
        /// A null assignment is ignored, so the key and app stay as they were. A non-null key is
        /// passed to the provider to get a COM pointer. Run handlers are hooked only if that
        /// pointer yields an IATVApp, but the key is stored either way.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set
            {
                if (value != null)
                {
                    IExchangerDesignProvider provider = this.UnityContainer.Resolve<IExchangerDesignProvider>();
                    IntPtr ptr = provider.GetATVInterface(null, value);
                    _app = this.PtrToApp(ptr);
                    if (_app != null)
                    {
                        _app.RunStarted += new IATVApp.RunStartedEventHandler(_app_RunStarted);
                        _app.RunFinished += new IATVApp.RunFinishedEventHandler(_app_RunFinished);
                    }
                    _key = value;
                }
            }
        }
        public bool ConsoleMode { get; set; }
        /// <summary>
        /// Clears the running flag before re-querying, so the commands become enabled again, then
        /// moves the tree to the results view.
        /// </summary>
        void _app_RunFinished()
        {
            _appIsRunning = false;
            RaiseCanExecuteChanged();
            NavigateToErrorsAndWarnings();
        }

       

        /// <summary>
        /// Passes the app to its own UpdatePrevious, then re-queries the commands, which now report
        /// disabled because the flag is set.
        /// </summary>
        void _app_RunStarted()
        {
            _appIsRunning = true;
            _app.UpdatePrevious(_app);
            RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Skipped in console mode. The navigation runs synchronously on the application's
        /// dispatcher, and NavigateToResultsForm is called by name through reflection with the
        /// app's Name as its single argument.
        /// </summary>
        private void NavigateToErrorsAndWarnings()
        {
            if (this.ConsoleMode)
                return;

            if (_navview != null)
            {
                TreeNavigatorView currentnavview = _navview as TreeNavigatorView;
                if (currentnavview != null)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    delegate()
                    {
                        TreeNavigatorViewModel vm = currentnavview.ViewModel;
                        if (vm != null)
                        {
                            vm.GetType().InvokeMember("NavigateToResultsForm",
                             BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
                             null, vm, new object[] { this._app.Name });
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Stores the view for later navigation and adds it as a new selected group. Each call adds
        /// another group, and only OnClosed clears them.
        /// </summary>
        public void SetBrowserTree(FrameworkElement view)
        {
            this._navview = view;
            OutlookBarGroup group = new OutlookBarGroup
            {
                Header = Properties.Resources.EDRNavigation,
                Content = view,
                IsSelected = true
            };
            this._navigation.Groups.Add(group);
        }

        /// <summary>
        /// Passing the element already shown does nothing. Otherwise the old element is removed
        /// before the new one goes into row 0, so this method leaves at most one of its elements in
        /// the grid.
        /// </summary>
        public void SetBrowserContent(FrameworkElement content)
        {
            if (this._currentContent == content)
                return;

            if (this._currentContent != null)
                this._contentGrid.Children.Remove(this._currentContent);

            this._contentGrid.Children.Add(content);
            Grid.SetRow(content, 0);
            this._currentContent = content;
        }

        /// <summary>
        /// Called when the control closes: it drops the aggregator subscription, detaches the run
        /// handlers, and empties the content grid and navigation groups.
        /// </summary>
        public void OnClosed()
        {
            this.UnityContainer.Resolve<IEventAggregator>().GetEvent<SizeCancelEvent>().Unsubscribe(this.OnSizeCancel);
            // Run handlers are detached while the app is still alive, so the app no longer holds
            // this closed control.
            if (_app != null && !_app.IsDestroyed)
            {
                _app.RunStarted -= _app_RunStarted;
                _app.RunFinished -= _app_RunFinished;
            }
            if (this._currentContent != null)
                this._contentGrid.Children.Remove(this._currentContent);

            this._currentContent = null;

            if (_navview != null)
            {
                this._navigation.Groups.Clear();
                TreeNavigatorViewModel viewModel = (this._navview as TreeNavigatorView).ViewModel;
                if (viewModel != null)
                {
                    // UnSubscribeEvents is non-public, so it is found and called through
                    // reflection. If it is absent nothing happens, and any exception it throws is
                    // swallowed so closing continues.
                    Type type = viewModel.GetType();
                    try
                    {
                        MethodInfo method = type.GetMethod("UnSubscribeEvents", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (method != null)
                            method.Invoke(viewModel, null);
                    }
                    catch (System.Exception)
                    {
                        //absorb
                    }
                }

            }
            this._navview = null;
        }

        /// <summary>
        /// A cancelled sizing run is handled like a finished one: the running flag is cleared, the
        /// commands are re-queried and the results form is shown.
        /// </summary>
        private void OnSizeCancel(SizeCancelEventArgs e)
        {
            this._app_RunFinished();
        }


        /// <summary>
        /// While a run is in progress, input is marked handled at the preview stage, which stops it
        /// reaching child controls. The three overrides below do the same for the other input
        /// events.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (_appIsRunning)
                e.Handled = true;

            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (_appIsRunning)
                e.Handled = true;

            base.OnPreviewMouseUp(e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (_appIsRunning)
                e.Handled = true;

            base.OnPreviewKeyUp(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (_appIsRunning)
                e.Handled = true;

            base.OnPreviewKeyDown(e);
        }

        public System.Windows.FrameworkElement CurrentContent
        {
            get { return _currentContent; }

        }

        private DelegateCommand<object> _cancelCommand;
        /// <summary>
        /// The command is created on first read, and RaiseCanExecuteChanged skips it until then.
        /// The other commands follow the same pattern.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new DelegateCommand<object>(ExecuteCancelCommand, CanExecuteCancelCommand);

                return _cancelCommand;
            }
        }

        private bool CanExecuteCancelCommand(object arg)
        {

            return (!_appIsRunning);
        }

        /// <summary>
        /// Asks for confirmation first. Only on Yes is a Cancel ConsoleEvent published, carrying
        /// the key and the console-mode flag.
        /// </summary>
        private void ExecuteCancelCommand(object arg)
        {
            var result = System.Windows.MessageBox.Show(Properties.Resources.CancelNag, Properties.Resources.Cancel, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
            if (result == System.Windows.MessageBoxResult.Yes)
            {
                ConsoleEventArgs e = new ConsoleEventArgs();
                e.Event = "Cancel";
                e.ObjectKey = this.Key;
                e.InConsoleMode = this.ConsoleMode;
                this.UnityContainer.Resolve<IEventAggregator>().GetEvent<ConsoleEvent>().Publish(e);
            }
        }

        private DelegateCommand<object> _sizeCommand;
        public ICommand SizeCommand
        {
            get
            {
                if (_sizeCommand == null)
                    _sizeCommand = new DelegateCommand<object>(ExecuteSizeCommand, CanExecuteSizeCommand);

                return _sizeCommand;
            }
        }

        private bool CanExecuteSizeCommand(object arg)
        {
            return (!_appIsRunning);
        }

        /// <summary>
        /// Publishes a Size ConsoleEvent only when an app was obtained from the key, although the
        /// command stays enabled without an app.
        /// </summary>
        private void ExecuteSizeCommand(object arg)
        {
            if (_app != null)
            {
                ConsoleEventArgs e = new ConsoleEventArgs();
                e.Event = "Size";
                e.ObjectKey = this.Key;
                e.InConsoleMode = this.ConsoleMode;
                this.UnityContainer.Resolve<IEventAggregator>().GetEvent<ConsoleEvent>().Publish(e);
            }
        }

        private DelegateCommand<object> _acceptDesignCommand;
        public ICommand AcceptDesignCommand
        {
            get
            {
                if (_acceptDesignCommand == null)
                    _acceptDesignCommand = new DelegateCommand<object>(ExecuteAcceptDesignCommand, CanExecuteAcceptDesignCommand);

                return _acceptDesignCommand;
            }
        }

        /// <summary>
        /// Outside console mode, the app is handed by reference to its service's UpdateApp through
        /// an object local. A ClosedConsole event is published in every case, even when there is no
        /// app or service.
        /// </summary>
        private void ExecuteAcceptDesignCommand(object arg)
        {
            IATVService service = null;
            if (_app != null)
                service = this._app.ATVService as IATVService;
            if (service != null)
            {
                if (!this.ConsoleMode)
                {
                    object app = _app;
                    service.UpdateApp(ref app);
                }
            }
            ConsoleEventArgs e = new ConsoleEventArgs();
            e.Event = "ClosedConsole";
            e.ObjectKey = this.Key;
            e.InConsoleMode = this.ConsoleMode;
            this.UnityContainer.Resolve<IEventAggregator>().GetEvent<ConsoleEvent>().Publish(e);
        }

     

        /// <summary>
        /// Enabled only when all of these hold: an app exists, its ResultStatus is 1, it has a
        /// service, that service's GetExecErrorNum does not return 1250, and no run is in progress.
        /// GetExecErrorNum is called late-bound through dynamic. The service null check comes
        /// first, so the dynamic call never runs on null.
        /// </summary>
        private bool CanExecuteAcceptDesignCommand(object arg)
        {
            return ((_app != null)
            && _app.ResultStatus == 1
            && _app.ATVService != null)
            && ((dynamic)_app.ATVService).GetExecErrorNum() != 1250
            && (!_appIsRunning);
        }


        private DelegateCommand<object> _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                    _saveCommand = new DelegateCommand<object>(ExecuteSaveCommand, CanExecuteSaveCommand);

                return _saveCommand;
            }
        }

        private bool CanExecuteSaveCommand(object arg)
        {
            return (!_appIsRunning);
        }

        private void ExecuteSaveCommand(object arg)
        {
            ConsoleEventArgs e = new ConsoleEventArgs();
            e.Event = "Save";
            e.ObjectKey = this.Key;
            e.InConsoleMode = this.ConsoleMode;
            this.UnityContainer.Resolve<IEventAggregator>().GetEvent<ConsoleEvent>().Publish(e);
        }           


        /// <summary>
        /// A zero pointer gives null. Otherwise the COM object is wrapped as a managed object and
        /// cast, which gives null if it does not implement IATVApp.
        /// </summary>
        private IATVApp PtrToApp(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
              return Marshal.GetObjectForIUnknown(ptr) as IATVApp;

            return null;
        }
        
        /// <summary>
        /// Called on each run start and finish so bound controls re-read CanExecute, since every
        /// command's state depends on the running flag.
        /// </summary>
        private void RaiseCanExecuteChanged()
        {
            if (_cancelCommand != null)
                _cancelCommand.RaiseCanExecuteChanged();

            if (_sizeCommand != null)
                _sizeCommand.RaiseCanExecuteChanged();

            if (_acceptDesignCommand != null)
                _acceptDesignCommand.RaiseCanExecuteChanged();

            if (_saveCommand != null)
                _saveCommand.RaiseCanExecuteChanged();
        }
    }
}
