/*
 * Code-behind for a ribbon that reaches its DataContext only through reflection, by member name,
 * so any view model exposing IsEDRRunning, RunModeButtons, ModelSetupContent, ResultsContent and
 * RaiseCanExecute can drive it. Whenever the DataContext becomes non-null, three button groups are
 * rebuilt from the view model's collections on the application dispatcher. SubscribePreviewEvents
 * attaches preview mouse handlers to the ribbon groups, and each handler routes to
 * HandlePreviewMouseDownEvent, which swallows the click while IsEDRRunning is true. Subscribe and
 * Unsubscribe are meant to be called in pairs, because C# events accept the same handler more than
 * once, so two Subscribe calls attach every handler twice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using Infragistics.Windows.Ribbon;
using BelneLia.Visualisation.CommonShell;
using Application = System.Windows.Application;

namespace BelneLia.ExchangerDesign.UserInterface
{
    /// <summary>
    /// Interaction logic for ExchangerDesignRibbon.xaml
    /// </summary>
    public partial class ExchangerDesignRibbon
    {
        /// <summary>
        /// Only the DataContext hook is attached here; the click blocking takes effect only after
        /// SubscribePreviewEvents has been called.
        /// </summary>
        public ExchangerDesignRibbon()
        {
            this.InitializeComponent();

            this.DataContextChanged += this.ExchangerDesignRibbon_DataContextChanged;
        }

        /// <summary>
        /// Both press and release are intercepted on the six button groups, so neither half of a
        /// click reaches their tools during a run; the print group intercepts only the release.
        /// </summary>
        public void SubscribePreviewEvents()
        {
            RunModeButtonGroup.PreviewMouseDown += RunModeButtonGroup_PreviewMouseDown;
            UnitsGroup.PreviewMouseDown += UnitsGroup_PreviewMouseDown;
            NextToolGroup.PreviewMouseDown += NextToolGroup_PreviewMouseDown;
            ConnectionStatusGroup.PreviewMouseDown += ConnectionStatusGroup_PreviewMouseDown;
            ResultsButtonGroup.PreviewMouseDown += ResultsButtonGroup_PreviewMouseDown;
            ModelSetupButtonGroup.PreviewMouseDown += ModelSetupButtonGroup_PreviewMouseDown;

            RunModeButtonGroup.PreviewMouseUp += RunModeButtonGroup_PreviewMouseUp;
            UnitsGroup.PreviewMouseUp += UnitsGroup_PreviewMouseUp;
            NextToolGroup.PreviewMouseUp += NextToolGroup_PreviewMouseUp;
            ConnectionStatusGroup.PreviewMouseUp += ConnectionStatusGroup_PreviewMouseUp;
            ResultsButtonGroup.PreviewMouseUp += ResultsButtonGroup_PreviewMouseUp;
            ModelSetupButtonGroup.PreviewMouseUp += ModelSetupButtonGroup_PreviewMouseUp;

            ribbonGroup_Print.PreviewMouseUp += ribbonGroup_Print_PreviewMouseUp;
        }

        /// <summary>
        /// Each -= removes a single attachment, so one Unsubscribe undoes exactly one earlier
        /// Subscribe.
        /// </summary>
        public void UnsubscribePreviewEvents()
        {
            RunModeButtonGroup.PreviewMouseDown -= RunModeButtonGroup_PreviewMouseDown;
            UnitsGroup.PreviewMouseDown -= UnitsGroup_PreviewMouseDown;
            NextToolGroup.PreviewMouseDown -= NextToolGroup_PreviewMouseDown;
            ConnectionStatusGroup.PreviewMouseDown -= ConnectionStatusGroup_PreviewMouseDown;
            ResultsButtonGroup.PreviewMouseDown -= ResultsButtonGroup_PreviewMouseDown;
            ModelSetupButtonGroup.PreviewMouseDown -= ModelSetupButtonGroup_PreviewMouseDown;

            RunModeButtonGroup.PreviewMouseUp -= RunModeButtonGroup_PreviewMouseUp;
            UnitsGroup.PreviewMouseUp -= UnitsGroup_PreviewMouseUp;
            NextToolGroup.PreviewMouseUp -= NextToolGroup_PreviewMouseUp;
            ConnectionStatusGroup.PreviewMouseUp -= ConnectionStatusGroup_PreviewMouseUp;
            ResultsButtonGroup.PreviewMouseUp -= ResultsButtonGroup_PreviewMouseUp;
            ModelSetupButtonGroup.PreviewMouseUp -= ModelSetupButtonGroup_PreviewMouseUp;

            ribbonGroup_Print.PreviewMouseUp -= ribbonGroup_Print_PreviewMouseUp;
        }

        #region handlers

        /// <summary>
        /// IsEDRRunning is read on every event rather than cached. The DataContext must be non-null
        /// and must expose that property, or InvokeMember throws. A null or non-bool value becomes
        /// a null bool? and the event is left alone.
        /// </summary>
        private void HandlePreviewMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            bool? isEDRRunning = this.DataContext.GetType().InvokeMember(
                "IsEDRRunning", BindingFlags.GetProperty, null, DataContext, null) as bool?;

            // Marking a tunnelling preview event handled stops the matching bubbling MouseDown or
            // MouseUp from reaching the tools inside the group, which makes the buttons
            // unclickable while a run is in progress.
            if (isEDRRunning.HasValue && isEDRRunning == true)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each per-group handler below, for press and for release, only forwards to the shared
        /// check, so changing the blocking rule needs a change in one place.
        /// </summary>
        private void ModelSetupButtonGroup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }
        private void ResultsButtonGroup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }
        private void ConnectionStatusGroup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }
        private void NextToolGroup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }
        private void UnitsGroup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }
        private void RunModeButtonGroup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }

        private void ExchangerDesign_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }

        private void ModelSetupButtonGroup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }
        private void ResultsButtonGroup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }
        private void ConnectionStatusGroup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }
        private void NextToolGroup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }
        private void UnitsGroup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }
        private void RunModeButtonGroup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }
        private void ribbonGroup_Print_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDownEvent(sender, e);
        }

        #endregion

        /// <summary>
        /// Setting the DataContext to null leaves the existing buttons in place. Otherwise the
        /// run-mode, model-setup and results groups are rebuilt in that order.
        /// </summary>
        private void ExchangerDesignRibbon_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                UpdateRunModeButtons();
                UpdateModelSetupButtons();
                UpdateResultsButtons();
            }
        }

        private void UpdateRunModeButtons()
        {
            // Dispatcher.Invoke runs the lambda synchronously on the UI thread and runs it inline
            // when the caller is already on that thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var buttonCollection = this.DataContext.GetType().InvokeMember(
                            "RunModeButtons", BindingFlags.GetProperty, null, DataContext, null);

                if (buttonCollection != null)
                {
                    // The group is cleared before it is refilled, so a later DataContext change
                    // replaces the run-mode tools instead of appending to them.
                    RunModeButtonGroup.Children.Clear();

                    // The collection is initialized on first use: Initialize is called only when
                    // Initialized reports false. Initialized must return a bool, or the cast
                    // throws.
                    bool initialized = (bool)buttonCollection.GetType().InvokeMember("Initialized", BindingFlags.GetProperty, null, buttonCollection, null);
                    if (!initialized)
                    {
                        buttonCollection.GetType().InvokeMember(
                            "Initialize", BindingFlags.InvokeMethod, null, buttonCollection, null);
                    }

                    // Count is called as a method (InvokeMethod), not read as a property. Items
                    // must be a RadioButtonTool array holding at least count entries. For example,
                    // a count of 3 adds rBtools[0], [1] and [2] in that order and ignores any
                    // further entries.
                    int count = (int)buttonCollection.GetType().InvokeMember("Count", BindingFlags.InvokeMethod, null, buttonCollection, null);
                    RadioButtonTool[] rBtools = (RadioButtonTool[])buttonCollection.GetType().InvokeMember("Items", BindingFlags.GetProperty, null, buttonCollection, null);
                    for (int i = 0; i < count; i++)
                    {
                        RunModeButtonGroup.Children.Add(rBtools[i]);
                    }
                }
            });
        }

        private void UpdateModelSetupButtons()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var buttonCollection = this.DataContext.GetType().InvokeMember(
                            "ModelSetupContent", BindingFlags.GetProperty, null, DataContext, null);

                if (buttonCollection != null)
                {
                    // A null ModelSetupContent leaves the group untouched, visibility included. A
                    // non-null value that is not a List<ButtonTool> still clears the group, so it
                    // ends up visible but empty.
                    ModelSetupButtonGroup.Items.Clear();

                    var buttonList = buttonCollection as List<ButtonTool>;
                    if (buttonList != null)
                    {
                        foreach (var btn in buttonList)
                        {
                            ModelSetupButtonGroup.Items.Add(btn);
                        }
                    }

                    ModelSetupButtonGroup.Visibility = Visibility.Visible;
                }
            });
        }

        private void UpdateResultsButtons()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Type thisType = this.DataContext.GetType();
                var buttonCollection = thisType.InvokeMember(
                            "ResultsContent", BindingFlags.GetProperty, null, DataContext, null);

                if (buttonCollection != null)
                {
                    // The results group follows the same rule: it is cleared for any non-null
                    // content and refilled only when that content is a List<ButtonTool>.
                    ResultsButtonGroup.Items.Clear();

                    var buttonList = buttonCollection as List<ButtonTool>;
                    if (buttonList != null)
                    {
                        foreach (var btn in buttonList)
                        {
                            ResultsButtonGroup.Items.Add(btn);
                        }
                    }

                    ResultsButtonGroup.Visibility = Visibility.Visible;
                }
                // This runs whether or not ResultsContent was found. Passing one null argument
                // means the view model's RaiseCanExecute must take exactly one parameter that
                // accepts null.
                thisType.InvokeMember(
                            "RaiseCanExecute", BindingFlags.InvokeMethod, null, DataContext, new object[] { null });
            });
        }
    }
}
