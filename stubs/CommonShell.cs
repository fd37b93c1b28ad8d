// Stand-in for the shell that loads the module (BelneLia.Visualisation.CommonShell): a host
// program, not rebuilt here. Plain types with only the members the module calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;

namespace BelneLia.Visualisation.CommonShell
{
    /// <summary>What a screen shows; the shell reuses an open screen whose subject satisfies it.</summary>
    public class ScreenSubject
    {
        public string NavigationGroupKey { get; set; }

        /// <summary>The base rule: a screen serves only the subject it was made for.</summary>
        public virtual bool SatisfiesScreenRequirements(ScreenSubject screenSubject)
        {
            return ReferenceEquals(this, screenSubject);
        }
    }

    public class ScreenState
    {
        public bool IsRestoreFromSavedLayout { get; set; }
    }

    /// <summary>A screen the shell shows as a document.</summary>
    public class ScreenContentControl : ContentControl
    {
        private double _zoom = 1.0;

        public string Header { get; set; }

        public IUnityContainer UnityContainer { get; private set; }

        public ScreenSubject ScreenSubject { get; private set; }

        /// <summary>The ribbons the shell shows while this screen is active.</summary>
        public ObservableCollection<object> ContextualRibbons { get; } = new ObservableCollection<object>();

        public double Zoom
        {
            get { return _zoom; }
            set
            {
                double old = _zoom;
                _zoom = value;
                if (old != value)
                {
                    OnZoomChanged(old, value);
                }
            }
        }

        public virtual void InitializeScreen(IUnityContainer container, ScreenSubject screenSubject, ScreenState screenState)
        {
            UnityContainer = container;
            ScreenSubject = screenSubject;
        }

        protected virtual void OnZoomChanged(double oldValue, double newValue)
        {
        }

        /// <summary>Called by the shell before the screen closes; setting Cancel keeps it open.</summary>
        protected internal virtual void OnClosing(CancelEventArgs args)
        {
        }

        /// <summary>Called by the shell once the screen has closed.</summary>
        protected internal virtual void OnClosed(EventArgs args)
        {
        }
    }

    public interface IShellMainWindow
    {
        ScreenContentControl ActiveDocumentScreen { get; }
    }

    public interface IShellApplication
    {
        Window ActiveWindow { get; }
    }

    /// <summary>The shell's window: it shows one screen at a time, the active one, under its ribbons.</summary>
    public class CommonShellWindow : Window, IShellMainWindow, IShellApplication
    {
        private ItemsControl _ribbons;

        public ScreenContentControl ActiveScreen { get; private set; }

        public ScreenContentControl ActiveDocumentScreen
        {
            get { return ActiveScreen; }
        }

        public Window ActiveWindow
        {
            get { return this; }
        }

        /// <summary>
        /// Shows the screen as the active one, with a live view of its contextual ribbons docked
        /// above it: the screen adds and clears its ribbons after it is shown.
        /// </summary>
        public void ShowScreen(ScreenContentControl screen)
        {
            ActiveScreen = screen;
            _ribbons = new ItemsControl { ItemsSource = screen.ContextualRibbons };
            DockPanel.SetDock(_ribbons, Dock.Top);
            var panel = new DockPanel();
            panel.Children.Add(_ribbons);
            panel.Children.Add(screen);
            Content = panel;
            Title = screen.Header;
        }

        /// <summary>Closes the screen unless its OnClosing cancels.</summary>
        public void CloseScreen(ScreenContentControl screen)
        {
            var args = new CancelEventArgs();
            screen.OnClosing(args);
            if (args.Cancel)
            {
                return;
            }
            if (ActiveScreen == screen)
            {
                ActiveScreen = null;
                _ribbons.ItemsSource = null;
                ((DockPanel)Content).Children.Clear();
                Content = null;
            }
            screen.OnClosed(EventArgs.Empty);
        }

        /// <summary>The window closes only once its screen has closed.</summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (ActiveScreen != null)
            {
                CloseScreen(ActiveScreen);
                e.Cancel = ActiveScreen != null;
            }
            base.OnClosing(e);
        }
    }

    /// <summary>Creates screens for the factory keys registered with it.</summary>
    public interface IScreenFactoryCatalog
    {
        void RegisterScreenFactory(DelegateScreenFactory screenFactory);
    }

    /// <summary>Keeps the screen factories by key and hands them back.</summary>
    public class ScreenFactoryCatalog : IScreenFactoryCatalog
    {
        private readonly Dictionary<string, DelegateScreenFactory> _factories = new Dictionary<string, DelegateScreenFactory>();

        public void RegisterScreenFactory(DelegateScreenFactory screenFactory)
        {
            _factories[screenFactory.Key] = screenFactory;
        }

        public DelegateScreenFactory GetScreenFactory(string key)
        {
            return _factories[key];
        }
    }

    /// <summary>A screen factory that calls a creation delegate.</summary>
    public class DelegateScreenFactory
    {
        private readonly Func<IUnityContainer, ScreenSubject, ScreenState, ScreenContentControl> _createScreen;

        public DelegateScreenFactory(string key, Func<IUnityContainer, ScreenSubject, ScreenState, ScreenContentControl> createScreen)
        {
            Key = key;
            _createScreen = createScreen;
        }

        public string Key { get; private set; }

        public ScreenContentControl CreateScreen(IUnityContainer container, ScreenSubject screenSubject, ScreenState screenState)
        {
            return _createScreen(container, screenSubject, screenState);
        }
    }

    /// <summary>Asks the shell to open a screen.</summary>
    public class ShowScreenEvent : CompositePresentationEvent<ShowScreenEventArgs>
    {
    }

    public class ShowScreenEventArgs
    {
        public string ScreenFactoryKey { get; set; }

        public ScreenSubject ScreenSubject { get; set; }

        public ScreenState ScreenState { get; set; }
    }

    /// <summary>An aggregator of its own for the forms of one screen.</summary>
    public class RoutingEventAggregator : EventAggregator
    {
    }

    /// <summary>The shell's navigation tree.</summary>
    public class TreeNavigatorView : UserControl
    {
        public TreeNavigatorViewModel ViewModel { get; set; }
    }

    public class TreeNavigatorViewModel
    {
    }
}
