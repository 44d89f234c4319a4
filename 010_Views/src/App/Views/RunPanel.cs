/*
 * Hosts the server-connection panel and shows the loading indicator, the space picker, the status
 * text, the result area or the action buttons according to the load state that
 * ConnectorHostProvider reports. RefreshAsync redraws once, attaches the load-state and
 * selected-space handlers, and then starts a reload, and each later provider event redraws through
 * UpdateView. Choices the user makes in the space combo box go back to the provider through
 * SelectSpace. The combo box's own change handler is detached whenever the code sets the selection
 * itself. A confirmed close reloads the provider and then runs RunCleanup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Projects;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Acls;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.Config;
using Morph.Server.Sdk.ModuleInfo;


namespace App.Views
{
    internal sealed partial class RunPanel : UserControl
    {
        #region Constructors (1) 

        public RunPanel()
        {
            InitializeComponent();
        }

        #endregion Constructors 

        #region Methods 

        /// <summary>
        /// Redraws before attaching handlers so the panel matches the current state before the
        /// reload raises any events.
        /// </summary>
        public async Task RefreshAsync()
        {
            UpdateView();
            ConnectorHostProvider.AddLoadStateChanged(OnLoadStateChanged);
            ConnectorHostProvider.AddSelectedSpaceChanged(OnSelectedSpaceChanged);
            await ConnectorHostProvider.ReloadAsync(CancellationToken.None);            
        }

        /// <summary>
        /// Detaches the same two provider handlers that RefreshAsync attaches.
        /// </summary>
        public void SubscribeEvents()
        {
            ConnectorHostProvider.RemoveLoadStateChanged(OnLoadStateChanged);
            ConnectorHostProvider.RemoveSelectedSpaceChanged(OnSelectedSpaceChanged);
        }

        private void OnLoadStateChanged(object sender, EventArgs args)
        {
            UpdateView();
        }

        private void OnSelectedSpaceChanged(object sender, EventArgs args)
        {
            UpdateView();
        }

        async private void OnLoaded(object sender, RoutedEventArgs args)
        {
            await ConnectorHostProvider.ReloadAsync(CancellationToken.None);
        }

        async private void OnCloseClick(object sender, RoutedEventArgs args)
        {
            await ConfirmWindowCloseAsync(Window.GetWindow(this));
        }

        /// <summary>
        /// Focus is queued on the dispatcher so it runs after the awaited close confirmation has
        /// finished.
        /// </summary>
        async private void OnConfirmAndFocusClick(object sender, RoutedEventArgs args)
        {
            await ConfirmWindowCloseAsync(Window.GetWindow(this));
            // set focus to space selector           
            await Dispatcher.BeginInvoke(new Action(FocusSpaceSelector));
        }

     
        /// <summary>
        /// The provider handler is detached around SelectSpace so any selected-space notification
        /// raised by this call does not run UpdateView, which would reset ItemsSource while the
        /// combo box is still changing.
        /// </summary>
        private void OnSpaceSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            ConnectorHostProvider.RemoveSelectedSpaceChanged(OnSelectedSpaceChanged);            
            ConnectorHostProvider.SelectSpace(SpaceSelector.SelectedValue as string);
            ConnectorHostProvider.AddSelectedSpaceChanged(OnSelectedSpaceChanged);                        
        }


        /// <summary>
        /// States not listed in the switch leave every element as it is.
        /// </summary>
        private void UpdateView()
        {
            switch (ConnectorHostProvider.GetLoadState())
            {
                case ServerLinkMode.Idle:
                    WpfUtil.SetVisibility(false, LoadingPanel, SpaceGrid, ResultPanel, StatusText, ActionButtons);
                    break;
                case ServerLinkMode.Initializing:                    
                    WpfUtil.SetVisibility(true, LoadingPanel);
                    WpfUtil.SetVisibility(false, SpaceGrid, ResultPanel, StatusText, ActionButtons);
                    break;
                case ServerLinkMode.Connecting:                    
                    WpfUtil.SetVisibility(false, LoadingPanel, SpaceGrid, ResultPanel);
                    WpfUtil.SetVisibility(true, StatusText, ActionButtons);

                    // The buttons animate only while connecting, and the Connected and Unavailable
                    // branches stop the animation.
                    ActionButtons.StartAnimation();
                    break;
                case ServerLinkMode.Connected:
                    WpfUtil.SetVisibility(false, LoadingPanel, ResultPanel, StatusText, ActionButtons);
                    WpfUtil.SetVisibility(true, SpaceGrid);

                    ActionButtons.StopAnimation();

                    // Detached while the code replaces the items and sets the index itself, so
                    // these changes do not reach OnSpaceSelectionChanged and call SelectSpace
                    // again.
                    SpaceSelector.SelectionChanged -= OnSpaceSelectionChanged;
                    SpaceSelector.ItemsSource = ConnectorHostProvider.GetServerStatus().Spaces?.Names;
                    // When there are no spaces or no selected name, the list is filled but no
                    // index is set.
                    if (!ConnectorHostProvider.GetServerStatus().Spaces.IsListNullOrEmpty() && !String.IsNullOrEmpty(ConnectorHostProvider.GetServerStatus().SelectedSpaceName))
                    {
                        if (ConnectorHostProvider.GetServerStatus().Spaces.ContainsName(ConnectorHostProvider.GetServerStatus().SelectedSpaceName))
                        {
                            SpaceSelector.SelectedIndex = ConnectorHostProvider.GetServerStatus().Spaces.IndexOfName(ConnectorHostProvider.GetServerStatus().SelectedSpaceName);
                        }
                        else
                        {
                            // If the stored name is missing, the code falls back to "Public" or to
                            // the first entry and reports that choice to the provider. For
                            // example, with spaces [A, Public] and stored name X, it selects index
                            // 1 and calls SelectSpace("Public").
                            if (ConnectorHostProvider.GetServerStatus().Spaces.ContainsName("Public"))
                            {
                                SpaceSelector.SelectedIndex = ConnectorHostProvider.GetServerStatus().Spaces.IndexOfName("Public");
                            }
                            else
                            {
                                SpaceSelector.SelectedIndex = 0;
                            }
                            ConnectorHostProvider.SelectSpace(SpaceSelector.SelectedValue as string);
                        }
                    }
                    SpaceSelector.SelectionChanged += OnSpaceSelectionChanged;
                    break;
                case ServerLinkMode.Unavailable:

                    WpfUtil.SetVisibility(false, LoadingPanel, SpaceGrid, StatusText);
                    WpfUtil.SetVisibility(true, ResultPanel, ActionButtons);
                    ActionButtons.StopAnimation();
                    break;
            }
        }

        /// <summary>
        /// Returns false and does nothing when WindowGuard refuses the close. Otherwise it reloads
        /// the provider before running cleanup and returns true. The handlers in this class ignore
        /// the result.
        /// </summary>
        async public static Task<bool> ConfirmWindowCloseAsync(Window window)
        {
            if (WindowGuard.ConfirmClose(window))
            {                
                await ConnectorHostProvider.ReloadAsync(CancellationToken.None);
                RunCleanup.Execute();
                return true;
            }
            return false;            
        }

        private void FocusSpaceSelector()
        {
            // The selector is hidden in every state except Connected, so focus is only moved when
            // it can be seen.
            if (SpaceSelector.IsVisible)
            {
                SpaceSelector.Focus();
            }
        }

        #endregion Methods 
    }
}
