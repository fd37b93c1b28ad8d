/*
 * Hosts one exchanger object's editing screen in the shell, either as a bare progress control or
 * as an EDR browser that pairs a form with a navigation tree and a contextual ribbon.
 * InitializeScreen picks the path by FormKey. It subscribes to shell events and builds a child
 * container with its own event aggregator for form-level events. It then resolves the factory,
 * creates the starting form for the object type, and reads the app object from that form's data
 * context by reflection. The shared fields _atvApp, _factory and contextRibbon link the connection
 * toggle, unit-set combo and zoom to that app and its document. OnClosing may veto the close;
 * OnClosed detaches, unsubscribes and disposes in order, then reports to the console.
 */
using Belnelia.ExchangerDesign.Infrastructure;
using Belnelia.ExchangerDesign.Infrastructure.Events;
using BelneLia.ActivationDashboard.Infrastructure.Contracts;
using BelneLia.Visualisation.CommonShell;
using ATVInterfacesVB;
using Infragistics.Windows;
using Microsoft.Practices.Composite.Events;
using Unity;
using Unity.Lifetime;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using UserControl = System.Windows.Controls.UserControl;
using Microsoft.Practices.Composite.Presentation.Commands;
using Resources = BelneLia.ExchangerDesign.UserInterface.Properties.Resources;

namespace BelneLia.ExchangerDesign.UserInterface
{
	/// <summary>
	/// Raises PropertyChanged so the ribbon's unit combo and connection button, whose DataContext
	/// is this screen, follow UnitsValue and the ConnectionStatus properties. The
	/// IEDRBrowserActiveChanged members build and drop the ribbon as the screen gains and loses
	/// focus.
	/// </summary>
	public class EDRBrowserScreen : ScreenContentControl, 
		INotifyPropertyChanged,
		IEDRBrowserActiveChanged

	{
		/// <summary>
		/// Null in console mode, before InitContextRibbon runs and after BrowserDeactived, so every
		/// use is null-checked.
		/// </summary>
		ExchangerDesignRibbon contextRibbon;
		/// <summary>
		/// Child container with its own singleton event aggregator. The factory and navigation view
		/// are resolved from it, and it is disposed on close after the form subscription is
		/// removed.
		/// </summary>
		IUnityContainer _formContainer;
		EDRBrowser _browser;
		EDRFormScreenSubject _browserFormSubject;
		IExchangerDesignFactory _factory;				
		/// <summary>
		/// Read from the starting form's DataContext through its AtvApp property. Stays null on the
		/// Progress path or when the form has no data context.
		/// </summary>
		IATVApp _atvApp;		
		/// <summary>
		/// Tokens are kept so the matching unsubscribe calls can find the handlers; each is nulled
		/// once removed.
		/// </summary>
		SubscriptionToken deletedToken;
		SubscriptionToken renamedToken;
		SubscriptionToken showChildScreenToken;
		SubscriptionToken HysysCloseCaseEventToken;
		SubscriptionToken EngineUpdateToken;

		/// <summary>
		/// Set when the screen closes itself because its object was deleted or the app began
		/// cleanup; OnClosing then skips the reconnect refresh.
		/// </summary>
		bool isDeleted = false;
		bool _isHysysClosing = false;
		/// <summary>
		/// Order matters: a list position plus one is the unit-set number sent to ChangeUnitSets,
		/// and UomSet minus one indexes back into this list.
		/// </summary>
		ObservableCollection<string> _UOMs;

		/// <summary>
		/// Events are subscribed and the child container is built before any content, because
		/// SubscribeToFormEvents registers the aggregator on that container. Exceptions inside the
		/// try block are caught and ignored, which leaves whatever was built up to that point in
		/// place.
		/// </summary>
		public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenStateOpaque)
		{
			base.InitializeScreen(container, screenSubjectOpaque, screenStateOpaque);
			_browserFormSubject = screenSubjectOpaque as EDRFormScreenSubject;
			this.Header = _browserFormSubject.Header;
			
			SubscribeToAggregateEvents();

			_formContainer = container.CreateChildContainer();
			SubscribeToFormEvents();

			// OnLoaded detaches itself, so the topmost adjustment happens once.
			Loaded += OnLoaded;
			try
			{
				// The Progress path shows the factory control directly: no browser, no ribbon, no
				// app and no console notification.
				if (_browserFormSubject.FormKey == "Progress")
				{
					_factory = _formContainer.Resolve<IExchangerDesignFactory>();
					FrameworkElement factoryContent = _factory.CreateUserControl(_browserFormSubject.FormKey, _browserFormSubject.ObjectType, _browserFormSubject.ObjectKey, true);
					this.Content = factoryContent;
				}
				else
				{
					_browser = container.Resolve<EDRBrowser>();
					_browser.Key = _browserFormSubject.ObjectKey;
					// Console mode hides the navigation pane and lets row 1 size to its content.
					if (_browserFormSubject.ConsoleMode)
					{
						_browser.ConsoleMode = true;
						_browser._navigation.Visibility = Visibility.Collapsed;
						_browser._contentGrid.RowDefinitions[1].Height = GridLength.Auto;
					}

					_factory = _formContainer.Resolve<IExchangerDesignFactory>();
					
					// pass content and treeview into edrbrowser
					string factoryKey = string.Empty;
					// Maps the object type to the key of its first form. An unlisted type leaves
					// the key empty, so content stays null and the browser is given null content.
					switch (_browserFormSubject.ObjectType)
					{
						case "Tasc":
							factoryKey = "frmTasConsoleA";
							break;
						case "Acol":
							factoryKey = "frmAcoConsoleA";
							break;
						case "Fire":
							factoryKey = "frmFirFirebox";
							break;
                        case "PlateFin":
                            factoryKey = "frmPlaGeneral";
                            break;
                        case "Aple":
                            factoryKey = "frmAplGeomSum";
                            break;
                        case "CoilWound":
                            factoryKey = "frmWouGeneral";
                            break;

					}

					FrameworkElement content = null;

					if (!string.IsNullOrEmpty(factoryKey))
					{
						content = _factory.CreateUserControl(factoryKey, _browserFormSubject.ObjectType, _browserFormSubject.ObjectKey, false);
					}

					if (null != content)
					{
						// AtvApp is read by name through reflection. If the data context has no
						// such property, InvokeMember throws and the outer catch ends the setup.
						object context = content.DataContext;
						if (null != context)
						{
							Type contextType = context.GetType();
							object atvApp = contextType.InvokeMember("AtvApp",
											BindingFlags.GetProperty, null, context, null);

							if (null != atvApp)
							{
								_atvApp = atvApp as IATVApp;

								// Marks only this app as selected for open by clearing the flag on
								// every other app registered with the same service.
								_atvApp.IsSelectedForOpen = true;
								foreach (KeyValuePair<string, IATVApp> keyValuePair in (_atvApp.ATVService as IATVService).Apps)
								{
									if (keyValuePair.Value != _atvApp)
									{
										keyValuePair.Value.IsSelectedForOpen = false;
									}
								}
							}
						}
					}

					_browser.SetBrowserContent(content);

					// The main tree view is cached and would otherwise be reused,
					// so a new EDRNavigationView is created every time the browser is created.
					string navigationModuleName = "BelneLia.EDR.Modules.Navigation";
					// The navigation assembly is loaded from BJacTop() + "\XEQ\" + module name +
					// ".dll", and the view type is resolved through the child container so its
					// dependencies come from there.
					Type navigationViewType = System.Reflection.Assembly
								.LoadFrom(container.Resolve<IEDRActivationParams>().BJacTop() + @"\XEQ\" + navigationModuleName + ".dll")
								.GetType("BelneLia.EDR.Modules.Navigation.EDRNavigationView");
					object navigation = _formContainer.Resolve(navigationViewType);
					_browser.SetBrowserTree(navigation as FrameworkElement);


					// These handlers are detached in OnClosed and OnUserControlClosed.
					if (_atvApp != null)
					{
						_atvApp.SignalSimulatorInputChanged += _atvApp_SimulatorInputChanged;
						_atvApp.SignalSubCleanUpStarted += _atvApp_SubCleanUpStarted;
					}

					base.Content = _browser;
					// Runs after Content is set, so the ribbon is added for a screen that already
					// shows the browser.
					InitContextRibbon(container);

					// Tell the Console screen that we have opened up the browser
					IEventAggregator eventAggregator = base.UnityContainer.Resolve<IEventAggregator>();
					eventAggregator.GetEvent<ConsoleEvent>().Publish(new ConsoleEventArgs()
					{
						Event = "EDRBrowserOpened",
						ObjectKey = this._browserFormSubject.ObjectKey,
						InConsoleMode = this._browser.ConsoleMode
					});

					//Resize ArraysMultiStreamApps if needed
					MethodInfo method = _factory.EDRDocument.GetType().GetMethod("ResizeArraysMultiStreamApps", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
					// The private resize method is found by name; when the document type lacks it,
					// GetMethod returns null and the step is skipped.
					if (method != null)
					{
						method.Invoke(_factory.EDRDocument, new object[] {_atvApp});
					}
					// Controls are refreshed only when the app has both arrays and scalars.
					if (_atvApp != null && _atvApp.Arrays.Count > 0 && _atvApp.Scalars.Count > 0)
					{
						_atvApp.UpdateControlsInArrays(_atvApp.Arrays);
						_atvApp.UpdateControlsInScalars(_atvApp.Scalars);
					}
				}

			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Invokes the document's private bw_RunCompleted with two null arguments, as if a
		/// background run had finished. OnEngineUpdate calls it for Run_Completed. A missing method
		/// is skipped, and exceptions are ignored.
		/// </summary>
		private void UpdateUIComponents()
		{
			try
			{                
				MethodInfo method = _factory.EDRDocument.GetType().GetMethod("bw_RunCompleted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				if (method != null)
				{
					method.Invoke(_factory.EDRDocument, new object[] { null, null });
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Null on the Progress path and after the screen closes.
		/// </summary>
		public object App
		{
			get
			{
				return _atvApp;
			}
		}

		/// <summary>
		/// Acts only for the "Browser" form key with an ObjectFactory. It reloads the factory's app
		/// and document for this object, then rebuilds the ribbon if BrowserDeactived had dropped
		/// it.
		/// </summary>
		public void BrowserActive()
		{
			if (_factory is ObjectFactory objectFactory && _browserFormSubject.FormKey == "Browser")
			{
				objectFactory.RefreshAppAndEDRDocument(_browserFormSubject.ObjectType, _browserFormSubject.ObjectKey);

				// active browser's ribbon
				if (contextRibbon == null)
				{
					InitContextRibbon(UnityContainer);
				}
			}
		}

		/// <summary>
		/// Detaches the unit-combo handler and preview events before clearing the ribbon, so a
		/// later BrowserActive builds a fresh one.
		/// </summary>
		public void BrowserDeactived()
		{
			if (contextRibbon != null)
			{
				contextRibbon.EDRcomboBoxUnits.SelectedItemChanged -= comboUnitSets_SelectedItemChanged;
				contextRibbon.UnsubscribePreviewEvents();

				contextRibbon.DataContext = null;
				contextRibbon = null;
				ContextualRibbons.Clear();
			}
		}

		/// <summary>
		/// Skipped entirely in console mode, which leaves contextRibbon and _UOMs null.
		/// </summary>
		private void InitContextRibbon(IUnityContainer container)
		{
			if (!_browserFormSubject.ConsoleMode)
			{
				_UOMs = new ObservableCollection<string>(new string[] {"US", "SI", "Metric", "Set1", "Set2", "Set3", "Hysys Field", "Hysys SI", "Hysys EuroSI"});
				contextRibbon = container.Resolve<ExchangerDesignRibbon>();
				// The combo and connection button bind to this screen, while the rest of the
				// ribbon binds to the factory's document.
				contextRibbon.EDRcomboBoxUnits.DataContext = this;
				contextRibbon.ConnectionStatusButton.DataContext = this;
				if (_factory != null)
				{
					contextRibbon.DataContext = _factory.EDRDocument;
				}

				ContextualRibbons.Add(contextRibbon);

				contextRibbon.EDRcomboBoxUnits.SelectedItemChanged += comboUnitSets_SelectedItemChanged;
				// Through NotConnectedConverter, the Run and RunMode groups are enabled only while
				// disconnected: a true status yields false. PlateFin objects get no binding, so
				// their groups stay enabled.
				Binding ConnectionStatusEnabledBinding = new Binding("ConnectionStatus_IsChecked")
				{
					Source = this,
					Mode = BindingMode.OneWay,
					FallbackValue = false,
					Converter = new NotConnectedConverter()
				};
				
				if (_browserFormSubject.ObjectType != "PlateFin")
				{
					BindingOperations.SetBinding(contextRibbon.ribbonGroup_Run, IsEnabledProperty, ConnectionStatusEnabledBinding);
					BindingOperations.SetBinding(contextRibbon.ribbonGroup_RunMode, IsEnabledProperty, ConnectionStatusEnabledBinding);
				}

				// Sets the caption, tooltip and image for the current connection state now that
				// contextRibbon exists.
				InitContextualRibbon();
				contextRibbon.SubscribePreviewEvents();

                // If the shell's active screen is not an EDR browser, the ribbon just built is
                // dropped again; BrowserActive rebuilds it later.
                var activeScreen = base.UnityContainer.Resolve<IShellApplication>().ActiveWindow as CommonShellWindow;
                if (activeScreen != null)
                {
                    var screen = activeScreen.ActiveScreen as EDRBrowserScreen;
                    if (screen == null)
                    {
                        BrowserDeactived();
                    }
                }
            }
        }

		/// <summary>
		/// Raises the host window to topmost only for Progress screens, so the progress display
		/// stays above other windows.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Bring Progress screen to top
			this.Loaded -= OnLoaded;
			Window parentWindow = Infragistics.Windows.Utilities.GetAncestorFromType(this, typeof(Window), true) as Window;
			if ((parentWindow != null) && (_browserFormSubject.FormKey == "Progress"))
			{
				parentWindow.Topmost = true;
			}
		}

		#region EDRBrowser
		/// <summary>
		/// Acts only while connected. On the UI thread it publishes InputChange at once. From
		/// another thread it queues the publish on the UI dispatcher, and the queued call skips it
		/// if the screen has since unloaded.
		/// </summary>
		void _atvApp_SimulatorInputChanged()
		{
			if (ConnectionStatus_IsChecked == true)
			{
				if (Dispatcher == System.Windows.Threading.Dispatcher.CurrentDispatcher)
				{
					UnityContainer.Resolve<IEventAggregator>().GetEvent<ConsoleEvent>().Publish(new ConsoleEventArgs()
					{
						Event = "InputChange",
						ObjectKey = this._browserFormSubject.ObjectKey,
						InConsoleMode = this._browser.ConsoleMode
					});
				}
				else
				{
					Dispatcher.BeginInvoke(new Action(() => { if (IsLoaded==true) { UnityContainer.Resolve<IEventAggregator>().GetEvent<ConsoleEvent>().Publish(new ConsoleEventArgs()
					{
						Event = "InputChange",
						ObjectKey = this._browserFormSubject.ObjectKey,
						InConsoleMode = this._browser.ConsoleMode
					});}}));
				}
			}
		}

		/// <summary>
		/// Closes the screen when the app starts cleanup. The isDeleted flag makes OnClosing skip
		/// the reconnect prompt; nothing happens if the active window is not a CommonShellWindow.
		/// </summary>
		void _atvApp_SubCleanUpStarted()
		{
			CommonShellWindow activeScreen = UnityContainer.Resolve<IShellApplication>().ActiveWindow as CommonShellWindow;
			if (activeScreen != null)
			{
				isDeleted = true;
				activeScreen.CloseScreen(this);
			}
		}

		/// <summary>
		/// Receives ShowScreenEvent from the child aggregator. Form-content requests open a new
		/// screen, run-status requests replace the browser's current content in place, and any
		/// other key is forwarded to the shell-wide aggregator.
		/// </summary>
		void OnShowChildScreen(ShowScreenEventArgs args)
		{
			if (args.ScreenFactoryKey == EDRScreenFactoryKeys.EDRFormContentFactoryKey)
			{
				EDRFormContentFactory.CreateScreen(UnityContainer, args.ScreenSubject, args.ScreenState);
			}
			else if (args.ScreenFactoryKey == EDRScreenFactoryKeys.SimulatorRunStatusScreenFactory)
			{
				FrameworkElement screenContent = _factory.CreateUserControl(args.ScreenFactoryKey, _browserFormSubject.ObjectType, _browserFormSubject.ObjectKey, false);

				if (screenContent != null)
				{
					_browser.SetBrowserContent(screenContent);
				}
			}
			else
			{
				UnityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(args);
			}
		}

		/// <summary>
		/// When the factory returns null, the browser keeps its current content.
		/// </summary>
		internal void SetBrowserContent(ScreenSubject screenSubjectOpaque, ScreenState screenStateOpaque)
		{
			FrameworkElement screenContent = _factory.CreateEDRFormControl(screenSubjectOpaque, _browserFormSubject.ObjectType, _browserFormSubject.ObjectKey);

			if (screenContent != null)
			{
				_browser.SetBrowserContent(screenContent);
			}

		}

		/// <summary>
		/// A selection equal to the current UnitsValue is ignored. An unknown name or a failure
		/// raises UnitsValue so the combo snaps back to the real set. Example: "SI" is at index 1,
		/// so ChangeUnitSets receives 2.
		/// </summary>
		void comboUnitSets_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
            if (e.NewValue != null && e.NewValue.ToString() != UnitsValue)
			{
                try
                {
                    int uomSetIndex = _UOMs.IndexOf(e.NewValue.ToString());
                    if (uomSetIndex == -1)
                    {
                        this.OnPropertyChanged("UnitsValue");
                    }
                    else
                    {
                        if (_factory.EDRDocument != null)
					{
						MethodInfo method = _factory.EDRDocument.GetType().GetMethod("ChangeUnitSets", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
						if (method != null)
						{
							method.Invoke(_factory.EDRDocument, new object[] { uomSetIndex + 1 });

						}
					}
                    }
                }
				catch (Exception)
                {
                    this.OnPropertyChanged("UnitsValue");
                }
            }
		}

        /// <summary>
        /// These subscriptions live on the shell-wide aggregator, not the child one, so they see
        /// events from every screen.
        /// </summary>
        private void SubscribeToAggregateEvents()
        {
			var eventAggregator = base.UnityContainer.Resolve<IEventAggregator>();
            deletedToken = eventAggregator.GetEvent<DeletedEvent>().Subscribe((o) => OnObjectDeleted(o));
            renamedToken = eventAggregator.GetEvent<RenameEvent>().Subscribe((o) => OnObjectRenamed(o));
            HysysCloseCaseEventToken = eventAggregator.GetEvent<HysysCloseCaseChangedEvent>().Subscribe((e) => OnHysysCloseCaseChanged(e));
            EngineUpdateToken = eventAggregator.GetEvent<EngineUpdateEvent>().Subscribe((o) => OnEngineUpdate(o));
        }

        /// <summary>
        /// Each token is nulled after removal, so calling this from both OnClosed and
        /// OnUserControlClosed unsubscribes only once.
        /// </summary>
        private void UnsubscribeToAggregateEvents()
        {
            if (this.deletedToken != null)
            {
                var eventAggregator = base.UnityContainer.Resolve<IEventAggregator>();
                eventAggregator.GetEvent<DeletedEvent>().Unsubscribe(this.deletedToken);
                this.deletedToken = null;
            }
            if (this.renamedToken != null)
            {
                var eventAggregator = base.UnityContainer.Resolve<IEventAggregator>();
                eventAggregator.GetEvent<RenameEvent>().Unsubscribe(this.renamedToken);
                this.renamedToken = null;
            }
            if (this.HysysCloseCaseEventToken != null)
            {
                var eventAggregator = base.UnityContainer.Resolve<IEventAggregator>();
                eventAggregator.GetEvent<HysysCloseCaseChangedEvent>().Unsubscribe(this.HysysCloseCaseEventToken);
                this.HysysCloseCaseEventToken = null;
            }
            if (this.EngineUpdateToken != null)
            {
                var eventAggregator = base.UnityContainer.Resolve<IEventAggregator>();
                eventAggregator.GetEvent<EngineUpdateEvent>().Unsubscribe(this.EngineUpdateToken);
                this.EngineUpdateToken = null;
            }
        }

        /// <summary>
        /// Registers a RoutingEventAggregator as a singleton in the child container. Anything
        /// resolved there that asks for IEventAggregator gets this same instance.
        /// </summary>
        private void SubscribeToFormEvents()
		{
			var eventAggregator = this._formContainer.RegisterType<IEventAggregator, RoutingEventAggregator>(
				new ContainerControlledLifetimeManager()).Resolve<IEventAggregator>();
			showChildScreenToken = eventAggregator.GetEvent<ShowScreenEvent>().Subscribe((args) => OnShowChildScreen(args));
		}

		/// <summary>
		/// Resolves from the child container, so it must run before _formContainer is disposed, as
		/// both close paths do.
		/// </summary>
		private void UnsubscribeToFormEvents()
		{
			if (this.showChildScreenToken != null)
			{
				var eventAggregator = _formContainer.Resolve<IEventAggregator>();
				eventAggregator.GetEvent<ShowScreenEvent>().Unsubscribe(this.showChildScreenToken);
				this.showChildScreenToken = null;
			}
		}

		/// <summary>
		/// The incoming key is compared after removing "/UNSETMONIKER"; for example,
		/// "E1/UNSETMONIKER" matches this screen's "E1".
		/// </summary>
		private void OnObjectDeleted(DeletedEventArgs args)
		{
			EDRFormScreenSubject formSubject = this.ScreenSubject as EDRFormScreenSubject;
			if (formSubject != null && formSubject.ObjectKey == args.ObjectKey.Replace("/UNSETMONIKER", ""))
			{
				CommonShellWindow activeScreen = this.UnityContainer.Resolve<IShellApplication>().ActiveWindow as CommonShellWindow;
				if (activeScreen != null)
				{
					isDeleted = true;
					activeScreen.CloseScreen(this);
				}
			}

		}

		/// <summary>
		/// Updates the key and name, then replaces every occurrence of the old name in the header.
		/// Example: header "Tasc E1" with old name E1 and new name E2 becomes "Tasc E2".
		/// </summary>
		private void OnObjectRenamed(RenameEventArgs args)
		{
			EDRFormScreenSubject formSubject = this.ScreenSubject as EDRFormScreenSubject;
			if (formSubject != null && formSubject.ObjectKey == args.OldKey)
			{
				formSubject.ObjectKey = args.NewKey;
				formSubject.ObjectName = args.NewName;
				formSubject.Header = formSubject.Header.Replace(args.OldName, args.NewName);
				this.Header = formSubject.Header;
			}
		}

		private void OnHysysCloseCaseChanged(HysysCloseCaseChangedArgs e)
		{
			this._isHysysClosing = e.HysysCaseClosing;
		}

		/// <summary>
		/// Only Run_Completed for this screen's own object is handled; other actions and objects
		/// are ignored.
		/// </summary>
		void OnEngineUpdate(EngineUpdateEventArgs args)
		{
			if (args.ObjectKey == _browserFormSubject.ObjectKey)
			{
				switch (args.Action)
				{
					case "Run_Completed":
						{
							this.UpdateUIComponents();
							break;
						}
				}
            }
        }
        #endregion

        #region IEDRBrowser
        /// <summary>
        /// Returns a new read-only wrapper over the same list on each get.
        /// </summary>
        public ReadOnlyObservableCollection<string> UOMs
        {
            get
            {
                return new ReadOnlyObservableCollection<string>(this._UOMs);
            }
        }

        /// <summary>
        /// Reads the app from the current form's data context. UomSet is 1-based: 3 gives index 2,
        /// "Metric". An out-of-range value, a missing AtvApp or any reflection error gives "".
        /// </summary>
        public string UnitsValue
        {
            get
            {
                if (this._browser.CurrentContent == null) return "";
                UserControl content = this._browser.CurrentContent as UserControl;
                object context = content.DataContext;
                if (context != null)
                {
                    Type contextType = context.GetType();
                    try
                    {
                        object atvApp = contextType.InvokeMember("AtvApp",
                                        BindingFlags.GetProperty, null, context, null);
                        if (atvApp != null)
                        {
                            int uomSet = (atvApp as IATVApp).UomSet - 1;
                            if (uomSet > -1 && uomSet < _UOMs.Count)
                            {
                                return _UOMs[uomSet];
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }
                return "";
            }
        }

        public bool UnitsEnabled { get { return this._browser.CurrentContent != null; } }

        /// <summary>
        /// Starts as connected, which makes the Run groups initially disabled through the
        /// converter.
        /// </summary>
        private bool? _connectionStatusIsChecked = true;

        /// <summary>
        /// The setter refreshes caption, tooltip, image and mode scalar before raising the change,
        /// so bindings read the updated values.
        /// </summary>
        public bool? ConnectionStatus_IsChecked
        {
            get
            {
                return this._connectionStatusIsChecked;
            }
            set
            {
                this._connectionStatusIsChecked = value;
                UpdateConnectionStatus();
                this.OnPropertyChanged("ConnectionStatus_IsChecked");
            }
        }

        private string _connectionStatusCaption = Properties.Resources.btn_Connected;

        public string ConnectionStatus_Caption
        {
            get
            {
                return this._connectionStatusCaption;
            }
            set
            {
                _connectionStatusCaption = value;
                this.OnPropertyChanged("ConnectionStatus_Caption");
            }
        }

        private string _connectionStatusToolTip;

        public string ConnectionStatus_ToolTip
        {
            get
            {
                return this._connectionStatusToolTip;
            }
            set
            {
                _connectionStatusToolTip = value;
                this.OnPropertyChanged("ConnectionStatus_ToolTip");
            }
        }
        #endregion

        #region ExchangerDesignRibbon

        private void InitContextualRibbon()
        {
            UpdateConnectionStatus(true);
        }

        /// <summary>
        /// Derives the mode scalar key from the object type and the simulator name from the
        /// service's StartUpMode. A null status updates nothing. True and false set caption,
        /// tooltip and ribbon image; only under Aspen Plus, with a known key present in Scalars, is
        /// the mode scalar changed.
        /// </summary>
        private void UpdateConnectionStatus(bool forgetUpdate = false)
        {
            string activeApp = "";
            string modeKey = null;
            if (_atvApp != null)
            {
                ATVInterfacesVB.IATVService atvService = _atvApp.ATVService as ATVInterfacesVB.IATVService;
                if (atvService != null)
                {
                    if (this._browserFormSubject != null)
                    {
                        switch (_browserFormSubject.ObjectType)
                        {
                            case "Tasc":
                                modeKey = "TascProgMode";
                                break;
                            case "Acol":
                                modeKey = "AcolProgMode";
                                break;
                            case "Fire":
                                modeKey = "CalcType_FuelFlow";
                                break;
                            case "PlateFin":
                                modeKey = "Calc_Mode";
                                break;
                            case "Aple":
                                modeKey = "PlateProgMode";
                                break;
                            case "CoilWound":
                                modeKey = "Calc_Mode";
                                break;
                        }
                    }

                    // For any other start-up mode activeApp stays "", so the image is left as is
                    // and the scalar branch is skipped.
                    if (atvService.StartUpMode == (int)ModesOptions.modeAPLUS)
                    {
                        activeApp = "Aspen Plus";
                    }
                    else if (atvService.StartUpMode == (int)ModesOptions.modeHYSYS)
                    {
                        activeApp = "Hysys";
                    }
                }
            }

            if (_connectionStatusIsChecked == true) // connected
            {
                this.ConnectionStatus_Caption = Properties.Resources.btn_Connected;
                this.ConnectionStatus_ToolTip = string.Format(Properties.Resources.tltp_Connected, activeApp);

                if (contextRibbon != null)
                {
                    if (activeApp == "Aspen Plus")
                    {
						contextRibbon.ConnectionStatusButton.LargeImage = GetImageSource(Properties.Resources.ConnectedStatus_APLUS_32);
                    }
                    else if (activeApp == "Hysys")
                    {
						contextRibbon.ConnectionStatusButton.LargeImage = GetImageSource(Properties.Resources.ConnectedStatus_HYSYS_32);
                    }
                }

                // update mode data
                if (this._atvApp != null && activeApp == "Aspen Plus" && !string.IsNullOrEmpty(modeKey))
                {
                    try
                    {
                        if (this._atvApp.Scalars != null && this._atvApp.Scalars.Contains(modeKey))
                        {
                            IATVScalar modeScalar = this._atvApp.Scalars[modeKey];
                            if (modeScalar != null)
                            {
                                this._atvApp.IsConnectedToSimulators = true;
                                // Simulation is the default when Program_mode is neither DESIGN
                                // nor RATING.
                                int modeVal = (int)ATVTasc_ProgMode.atvTascProgModeSimulation;
                                if (this._browserFormSubject.Program_mode == "DESIGN")
                                {
                                    modeVal = (int)ATVTasc_ProgMode.atvTascProgModeDesign;
                                }
                                else if (this._browserFormSubject.Program_mode == "RATING")
                                {
                                    modeVal = (int)ATVTasc_ProgMode.atvTascProgModeRating;
                                }

                                modeScalar.set_Value("", modeVal);

                                // The mode stays locked while connected, because it was just set
                                // from the screen subject's Program_mode.
                                modeScalar.Enabled = false;
                                this._atvApp.AsyncCheckData(false);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (_connectionStatusIsChecked == false)
            {
                this.ConnectionStatus_Caption = Properties.Resources.btn_Disconnected;
                this.ConnectionStatus_ToolTip = string.Format(Properties.Resources.tltp_Disconnected, activeApp);

                if (contextRibbon != null)
                {
                    if (activeApp == "Aspen Plus")
                    {
						contextRibbon.ConnectionStatusButton.LargeImage = GetImageSource(Properties.Resources.OfflineStatus_APLUS_32);
                    }
                    else if (activeApp == "Hysys")
                    {
						contextRibbon.ConnectionStatusButton.LargeImage = GetImageSource(Properties.Resources.OfflineStatus_HYSYS_32);
                    }
                }
                // update mode data
                if (this._atvApp != null && activeApp == "Aspen Plus" && !string.IsNullOrEmpty(modeKey))
                {
                    try
                    {
                        if (this._atvApp.Scalars != null && this._atvApp.Scalars.Contains(modeKey))
                        {
                            IATVScalar modeScalar = this._atvApp.Scalars[modeKey];
                            if (modeScalar != null)
                            {
                                // The app is flagged disconnected and the mode scalar is unlocked.
                                this._atvApp.IsConnectedToSimulators = false;
                                modeScalar.Enabled = true;
                                this._atvApp.AsyncCheckData(false);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

		private ImageSource GetImageSource(System.Drawing.Icon icon)
		{
			// Builds a WPF bitmap from the resource icon's handle, using the icon's own size. The
			// bitmap holds a copy, so the icon, fresh from the resources on each call, is disposed.
			using (icon)
				return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
					icon.Handle,
					Int32Rect.Empty,
					System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
		}

		/// <summary>
		/// Each get returns a new command bound to ExecuteConnectionStatusCommand.
		/// </summary>
		public ICommand ConnectionStatusCommand
		{
			get
			{
				return new DelegateCommand<object>(ExecuteConnectionStatusCommand);
			}
		}

        /// <summary>
        /// Copies the checked state to the app (null counts as false). When the state is true, it
        /// asks the document, without a dialog, to come back online and ignores the answer. It then
        /// publishes Connect or Disconnect to the console.
        /// </summary>
        private void ExecuteConnectionStatusCommand(object arg)
        {
            if (_atvApp != null)
            {
                if (this._connectionStatusIsChecked != null)
                {
                    _atvApp.IsConnectedToSimulators = (bool)_connectionStatusIsChecked;
                }
                else
                {
                    _atvApp.IsConnectedToSimulators = false;
                }
            }
            ShouldUpdateGeomFromDesign(_connectionStatusIsChecked, false);

            UnityContainer.Resolve<IEventAggregator>().GetEvent<ConsoleEvent>().Publish(new ConsoleEventArgs()
            {
                Event = (bool)this.ConnectionStatus_IsChecked ?
                                    "Connect" :
                                    "Disconnect",
                ObjectKey = this._browserFormSubject.ObjectKey,
                InConsoleMode = this._browser.ConsoleMode
            });
        }

        /// <summary>
        /// Values are fixed because an int returned by reflection is cast to this enum.
        /// </summary>
        enum ReconnectDialogueResponse
        {
            Cancel = 0,
            ApplyResults =1,
            Continue =2
        }

        /// <summary>
        /// Null or false input returns Continue without touching the document; only true with an
        /// app calls OnEDRBackOnline.
        /// </summary>
        private ReconnectDialogueResponse ShouldUpdateGeomFromDesign(bool? shouldUpdate,bool showDialog)
        {
            // OnEDRBackOnline is invoked by name, and its int result is cast to this enum. The
            // member values 0, 1 and 2 must match what it returns. A screen with no app has
            // nothing to bring back online.
            if (shouldUpdate != null)
            {
                if (shouldUpdate == true && _atvApp != null)
                {
                    object[] parameters = new object[] { _atvApp.Name, showDialog };
                    return (ReconnectDialogueResponse)_factory.EDRDocument.GetType().InvokeMember("OnEDRBackOnline",
                             BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, _factory.EDRDocument, parameters);
                }
            }
            return ReconnectDialogueResponse.Continue;
        }
        #endregion
        #region Events Handling

        /// <summary>
        /// Ctrl plus the wheel zooms by 1.25 upward or 0.8 downward, so one notch up then one down
        /// returns to the same zoom (1.25 × 0.8 = 1). The base handler still runs.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Delta > 0)
                {
                    this.Zoom *= 1.25;
                }
                else
                {
                    this.Zoom *= 0.8;
                }
            }

            base.OnPreviewMouseWheel(e);
        }

        /// <summary>
        /// Finds the content's interface named IShellZoomable by name and calls its Zoom with the
        /// old and new values; errors are ignored and the base handler always runs.
        /// </summary>
        protected override void OnZoomChanged(double oldValue, double newValue)
        {
            if (this._browser != null && this._browser.CurrentContent != null)
            {
                Type contentType = this._browser.CurrentContent.GetType();
                try
                {
                    Type zoomType = contentType.GetInterfaces().FirstOrDefault(typ => typ.Name == "IShellZoomable");
                    if (zoomType != null)
                    {
                        zoomType.InvokeMember("Zoom", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null,
                            this._browser.CurrentContent, new object[] { oldValue, newValue });
                    }
                }
                catch (Exception)
                {
                }
            }
            base.OnZoomChanged(oldValue, newValue);
        }
        #endregion

        #region Window Closing
        /// <summary>
        /// A Progress screen stops a running engine. A browser closed while disconnected, and not
        /// because of a Hysys case close or deletion, reloads its app and document and shows the
        /// reconnect dialog; Cancel keeps the screen open.
        /// </summary>
        protected override  void OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            if (_browserFormSubject.FormKey == "Progress")
            {
                SizingProgress progress = Content as SizingProgress;
                //in case of cancel of calculation
                if (progress != null && progress.App != null && progress.IsRunning)
                {
                    progress.App.Engine.Stop(0);
                }
            }
            else
            {
                if (_connectionStatusIsChecked == false &&
                    !this._isHysysClosing && !isDeleted)
                {
                    // if disconnected, refresh edrdocument from app
                    (_factory as ObjectFactory).RefreshAppAndEDRDocument(_browserFormSubject.ObjectType, _browserFormSubject.ObjectKey);

					if (ShouldUpdateGeomFromDesign(true, true) == ReconnectDialogueResponse.Cancel)
						args.Cancel = true;
				}
			}
			base.OnClosing(args);
		}

		/// <summary>
		/// App handlers are detached only if the app is not already destroyed. The form
		/// subscription is removed before the child container is disposed. ConsoleMode comes from
		/// the screen subject because _browser is null on the Progress path. A close while
		/// disconnected publishes Connect before ClosedBrowser.
		/// </summary>
		protected override void OnClosed(EventArgs args)
		{
			if (_atvApp != null && !_atvApp.IsDestroyed)
			{
				_atvApp.SignalSimulatorInputChanged -= _atvApp_SimulatorInputChanged;
				_atvApp.SignalSubCleanUpStarted -= _atvApp_SubCleanUpStarted;
				_atvApp = null;
			}
			if (_browser != null)
			{
				_browser.OnClosed();
			}

			UnsubscribeToAggregateEvents();
			UnsubscribeToFormEvents();

			if (_formContainer != null)
			{
				_formContainer.Dispose();
			}

			if (contextRibbon != null)
			{
				contextRibbon.EDRcomboBoxUnits.DataContext = null;
				contextRibbon.EDRcomboBoxUnits.SelectedItemChanged -= comboUnitSets_SelectedItemChanged;

				contextRibbon.DataContext = null;
			}

			if (_factory != null)
			{
				_factory.Dispose();
				_factory = null;
			}

			base.OnClosed(args);

            if (_connectionStatusIsChecked == false)
            {
                this.UnityContainer.Resolve<IEventAggregator>().GetEvent<ConsoleEvent>().Publish(new ConsoleEventArgs()
                    {
                        Event = "Connect",
                        ObjectKey = this._browserFormSubject.ObjectKey,
                        InConsoleMode = this._browserFormSubject.ConsoleMode
                    });
            }
            
            // Tell the Console screen that we have closed the browser
            this.UnityContainer.Resolve<IEventAggregator>().GetEvent<ConsoleEvent>().Publish(new ConsoleEventArgs()
            {
                Event = "ClosedBrowser",
                ObjectKey = this._browserFormSubject.ObjectKey,
                InConsoleMode = this._browserFormSubject.ConsoleMode
            });

		}

		/// <summary>
		/// Same teardown as OnClosed without ribbon cleanup or console events, and it detaches app
		/// handlers without the IsDestroyed check. Nulled fields and tokens make a later OnClosed
		/// skip those steps.
		/// </summary>
		public void OnUserControlClosed()
		{
			if (_atvApp != null)
			{
				_atvApp.SignalSimulatorInputChanged -= _atvApp_SimulatorInputChanged;
				_atvApp.SignalSubCleanUpStarted -= _atvApp_SubCleanUpStarted;
				_atvApp = null;
			}
			if (_browser != null)
			{
				_browser.OnClosed();
			}

			UnsubscribeToAggregateEvents();
			UnsubscribeToFormEvents();

			if (_formContainer != null)
			{
				_formContainer.Dispose();
			}

			if (_factory != null)
			{
				_factory.Dispose();
				_factory = null;
			}
		}
		#endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so a concurrent unsubscribe between the null
        /// check and the call cannot leave it null.
        /// </summary>
        protected void OnPropertyChanged(string changed)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(changed));
            }
        }
        #endregion

        #region NotConnectedConverter
        /// <summary>
        /// Maps true to false and false to true; null or a non-bool value gives false. ConvertBack
        /// returns the value unchanged, since the binding that uses it is one-way.
        /// </summary>
        private class NotConnectedConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return !(value as bool? ?? true);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value;
            }
        }

        #endregion
    }


}
