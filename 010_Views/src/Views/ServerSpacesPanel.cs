/*
 * Shows a server-link panel whose visible parts follow the state returned by
 * AppServices.gpw().cfo(), which is one of PanelState None, NotConfigured, Connecting, Connected
 * or Failed. InitializeAsync draws the current state, hands OnStateChanged to cfq and awaits cfl,
 * and each later OnStateChanged call redraws through UpdateState. In the Connected state the combo
 * box is filled from cfe().Spaces and its selection is passed back through cfh;
 * SelectedSpaceChanged is not raised for the selection UpdateState sets itself. The edit and
 * refresh clicks both go through SaveSpacesAsync, which edits the link in ServerLinkWindow and
 * stores and reloads it only when that edit returns true.
 */
using Morph.CSContracts.Util;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Views
{
    internal sealed class ServerSpacesPanel : UserControl, IComponentConnector
    {
        internal TextBlock hintText;
        internal HyperlinkTextBlock spaceEditor;
        internal StackPanel actionPanel;
        internal Image statusImage;
        internal Grid loadingGrid;
        internal GroupedComboBox spaceSelector;
        internal RefreshButton spaceActionBar;
        internal Morph.Controls.ImageButton imageButton;
        /// <summary>
        /// Set on the first InitializeComponent call, so any later call returns without loading the
        /// markup again.
        /// </summary>
        private bool contentLoaded;

        public ServerSpacesPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UpdateState runs first so the panel matches the current state before anything is
        /// awaited, and OnStateChanged is handed to cfq before cfl is awaited, so it is already in
        /// place for the whole await; CancellationToken.None means the load cannot be cancelled
        /// from here.
        /// </summary>
        public async Task InitializeAsync()
        {
            this.UpdateState();
            AppServices.gpw().cfq(new EventHandler(this.OnStateChanged));
            await AppServices.gpw().cfl(System.Threading.CancellationToken.None);
        }

        private async Task SaveSpacesAsync()
        {
            // The link from cfe is passed by ref so the window can replace it; only when
            // EditServerLink returns true is the edited value handed to cff and cfl awaited,
            // otherwise nothing is stored or reloaded.
            var serverLink = AppServices.gpw().cfe();
            if (ServerLinkWindow.EditServerLink(ref serverLink, null))
            {
                AppServices.gpw().cff(serverLink);
                await AppServices.gpw().cfl(System.Threading.CancellationToken.None);
            }
        }

        public event EventHandler SelectedSpaceChanged;

        private void RaiseSelectedSpaceChanged()
        {
            // The delegate is copied to a local so a handler removed between the null check and
            // the call cannot cause a call on null; subscribers receive null as sender, not this
            // panel.
            EventHandler handler = this.SelectedSpaceChanged;
            if (handler == null)
            {
                return;
            }
            handler(null, System.EventArgs.Empty);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings.Lookup(1419713577), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventHandler(Type type, string text)
        {
            // Binds the named instance method of this panel to the given delegate type;
            // Delegate.CreateDelegate throws if no matching method exists.
            return Delegate.CreateDelegate(type, this, text);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Stores each named markup element under its connection id, 1 to 8, into its field;
            // each cast throws InvalidCastException if the target has another type.
            switch (connectionId)
            {
                case 1:
                    this.hintText = (TextBlock)target;
                    return;
                case 2:
                    this.spaceEditor = (HyperlinkTextBlock)target;
                    return;
                case 3:
                    this.actionPanel = (StackPanel)target;
                    return;
                case 4:
                    this.statusImage = (Image)target;
                    return;
                case 5:
                    this.loadingGrid = (Grid)target;
                    return;
                case 6:
                    this.spaceSelector = (GroupedComboBox)target;
                    return;
                case 7:
                    this.spaceActionBar = (RefreshButton)target;
                    return;
                case 8:
                    this.imageButton = (Morph.Controls.ImageButton)target;
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }

        public void SubscribeChanges()
        {
            // Hands cfr the same OnStateChanged handler that InitializeAsync hands to cfq.
            AppServices.gpw().cfr(new EventHandler(this.OnStateChanged));
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            this.UpdateState();
        }

        private void UpdateState()
        {
            // Every state sets the visibility of the same five elements, spaceEditor, loadingGrid,
            // actionPanel, hintText and spaceActionBar; None hides all five.
            switch (AppServices.gpw().cfo())
            {
                case PanelState.None:
                    WpfUtil.SetVisibility(false, new UIElement[]
        {
            this.spaceEditor,
            this.loadingGrid,
            this.actionPanel,
            this.hintText,
            this.spaceActionBar
        });
                    break;
                case PanelState.NotConfigured:
                    WpfUtil.SetVisibility(true, new UIElement[]
        {
            this.spaceEditor
        });
                    WpfUtil.SetVisibility(false, new UIElement[]
        {
            this.loadingGrid,
            this.actionPanel,
            this.hintText,
            this.spaceActionBar
        });
                    break;
                case PanelState.Connecting:
                    WpfUtil.SetVisibility(false, new UIElement[]
        {
            this.spaceEditor,
            this.loadingGrid,
            this.actionPanel
        });
                    WpfUtil.SetVisibility(true, new UIElement[]
        {
            this.hintText,
            this.spaceActionBar
        });
                    // Connecting calls ghu on spaceActionBar, while Connected and Failed call ghv
                    // on it.
                    this.spaceActionBar.ghu();
                    break;
                case PanelState.Connected:
                    WpfUtil.SetVisibility(false, new UIElement[]
        {
            this.spaceEditor,
            this.actionPanel,
            this.hintText,
            this.spaceActionBar
        });
                    WpfUtil.SetVisibility(true, new UIElement[]
        {
            this.loadingGrid
        });
                    this.spaceActionBar.ghv();
                    // The handler is detached while ItemsSource and the selection are set, so
                    // these changes neither reach cfh through OnSpaceSelectionChanged nor raise
                    // SelectedSpaceChanged; it is attached again at the end of the case.
                    this.spaceSelector.SelectionChanged -= this.OnSpaceSelectionChanged;
                    this.spaceSelector.ItemsSource = AppServices.gpw().cfe().Spaces?.Names;
                    // The selection is only set when there are spaces and a saved name; otherwise
                    // the new ItemsSource decides it and nothing is passed to cfh.
                    if (!CollectionUtil.IsListNullOrEmpty(AppServices.gpw().cfe().Spaces) && !string.IsNullOrEmpty(AppServices.gpw().cfe().SelectedSpaceName))
                    {
                        if (AppServices.gpw().cfe().Spaces.ContainsName(AppServices.gpw().cfe().SelectedSpaceName))
                        {
                            this.spaceSelector.SelectedValue = AppServices.gpw().cfe().SelectedSpaceName;
                        }
                        else
                        {
                            // Fallback when the saved name is not in the list: with spaces A and B
                            // and saved name C, the resource-string name is chosen if listed, else
                            // index 0, here A, and A is then passed to cfh.
                            if (AppServices.gpw().cfe().Spaces.ContainsName(ResourceStrings.Lookup(1419713567)))
                            {
                                this.spaceSelector.SelectedValue = ResourceStrings.Lookup(1419713567);
                            }
                            else
                            {
                                this.spaceSelector.SelectedIndex = 0;
                            }
                            AppServices.gpw().cfh(this.spaceSelector.SelectedValue as string);
                        }
                    }
                    this.spaceSelector.SelectionChanged += this.OnSpaceSelectionChanged;
                    break;
                case PanelState.Failed:
                    WpfUtil.SetVisibility(false, new UIElement[]
        {
            this.spaceEditor,
            this.loadingGrid,
            this.hintText
        });
                    WpfUtil.SetVisibility(true, new UIElement[]
        {
            this.actionPanel,
            this.spaceActionBar
        });
                    this.spaceActionBar.ghv();
                    // Failed shows actionPanel and puts the result of cfm on the tooltip of
                    // statusImage.
                    this.statusImage.ToolTip = AppServices.gpw().cfm();
                    break;
            }
        }

        private void OnSpaceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs only for selections made while the handler is attached; a SelectedValue that is
            // not a string reaches cfh as null.
            AppServices.gpw().cfh(this.spaceSelector.SelectedValue as string);
            this.RaiseSelectedSpaceChanged();
        }

        private async void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            await this.SaveSpacesAsync();
        }

        private async void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            // Runs cfl again on the current link without opening the edit window.
            await AppServices.gpw().cfl(System.Threading.CancellationToken.None);
        }

        private async void OnSpaceEditorClick(object sender, RoutedEventArgs e)
        {
            await this.SaveSpacesAsync();
            // Focus is queued on the dispatcher so it runs after work already pending there;
            // IsVisible is false when the selector or any ancestor is hidden, so focus is skipped
            // unless the panel shows it.
            await this.Dispatcher.BeginInvoke(new Action(this.FocusSpaceSelector));
        }

        private void FocusSpaceSelector()
        {
            if (this.spaceSelector.IsVisible)
            {
                this.spaceSelector.Focus();
            }
        }
    }
}
