namespace App.Views {
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using System;
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// PairedColumnsSelectorWithHeader
    /// </summary>
    internal sealed class TypifiedTextPairsEditor : UserControl, System.Windows.Markup.IComponentConnector {

        private dje_z8CFQF9XKDTZ2L9DA6TR79RAXT2UA_ejd actionHost;

        private bool showInputs;

        private bool showDefaults;

        private IEnumerable<string> suggestions;

        private EventHandler changed;

        internal CollapsiblePanel TemplateHost;

        internal HeaderedItemsControl PairsItemsControl;

        internal Grid ContentGrid;

        internal TextBlock TitleText;

        internal TextBlock SubtitleText;

        internal Morph.Controls.ImageButton RemoveButton;

        internal dje_zFCMAUD2ETDL3CWUXG7TRU23THQQA_ejd PairValueBox;

        private bool contentLoaded;
        
        private string defaultValue = string.Empty;
        
        public TypifiedTextPairsEditor() {
            this.InitializeComponent();
            this.PairsItemsControl.ItemContainerGenerator.StatusChanged += new System.EventHandler(this.OnItemContainerStatusChanged);
            ((INotifyCollectionChanged)(this.PairsItemsControl.Items)).CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnItemsCollectionChanged);
        }
        
        public dje_z8CFQF9XKDTZ2L9DA6TR79RAXT2UA_ejd GetActionHost() {
            return this.actionHost;
        }
        
        public void SetActionHost(dje_z8CFQF9XKDTZ2L9DA6TR79RAXT2UA_ejd host) {
            this.actionHost = host;
        }
        
        public bool ShowInputs {
            get {
                return this.showInputs;
            }
            set {
                this.showInputs = value;
            }
        }
        
        public bool ShowDefaults {
            get {
                return this.showDefaults;
            }
            set {
                this.showDefaults = value;
            }
        }
        
        public string DefaultValue {
            get {
                return this.defaultValue;
            }
            set {
                this.defaultValue = value;
            }
        }
        
        private void OnItemContainerStatusChanged(object sender, System.EventArgs args) {
            if ((this.GetActionHost() == null)) {
                return;
            }
            if ((this.PairsItemsControl.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)) {
                foreach (TypifiedTextPair pair in this.PairsItemsControl.Items) {
                    dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd firstBox = ((dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd)(WpfUtil.FindItemControl<dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd>(this.PairsItemsControl, pair, "col1", true)));
                    firstBox.SetFilePathValue(this.GetActionHost().rsj());
                    if ((this.ShowInputs == false)) {
                        firstBox.HideChoiceMode();
                    }
                    else {
                        if ((string.IsNullOrEmpty(this.DefaultValue) == false)) {
                            firstBox.ChoiceModeLabelText = this.DefaultValue;
                            firstBox.SetPrimaryOptions(this.GetSuggestions());
                        }
                    }
                    if ((this.ShowDefaults == false)) {
                        firstBox.HideFolderMode();
                    }
                    else {
                        firstBox.RefreshChoicesFromMetaData(this.GetActionHost()?.Action?.FirstInput);
                    }
                    dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd secondBox = ((dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd)(WpfUtil.FindItemControl<dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd>(this.PairsItemsControl, pair, "col2", true)));
                    secondBox.SetFilePathValue(this.GetActionHost().rsj());
                    if ((this.ShowInputs == false)) {
                        secondBox.HideChoiceMode();
                    }
                    else {
                        if ((string.IsNullOrEmpty(this.DefaultValue) == false)) {
                            secondBox.ChoiceModeLabelText = this.DefaultValue;
                            secondBox.SetPrimaryOptions(this.GetSuggestions());
                        }
                    }
                    if ((this.ShowDefaults == false)) {
                        secondBox.HideFolderMode();
                    }
                    else {
                        secondBox.RefreshChoicesFromMetaData(this.GetActionHost()?.Action?.FirstInput);
                    }
                }
            }
        }
        
        private void OnItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args) {
            if ((args.Action == NotifyCollectionChangedAction.Add) 
                        || (args.Action == NotifyCollectionChangedAction.Remove)) {
                this.UpdateRemoveButton();
            }
        }
        
        private void dje_zS5SETGJPPBVCJZA_ejd(object sender, RoutedEventArgs args) {
            this.GetPairs().Add(new TypifiedTextPair());
            this.GetActionHost()?.pxt();
            this.OnChanged(EventArgs.Empty);
        }
        
        private void dje_zSKHYZMAUYNXGLZ2_ejd(object sender, RoutedEventArgs args) {
            Morph.Controls.ImageButton button = ((Morph.Controls.ImageButton)(sender));
            this.GetPairs().Remove(((TypifiedTextPair)(button.Tag)));
            this.GetActionHost()?.pxt();
            this.OnChanged(EventArgs.Empty);
        }
        
        private void dje_z75QCMVNHLQVV5BA_ejd(object sender, RoutedEventArgs args) {
            if (ListEditorDialog<TypifiedTextPair>.htn(this.GetPairs(), this.LocalizeText("New"), null, this.RemoveButtonTooltip, null, null, null)) {
                this.OnChanged(EventArgs.Empty);
            }
        }
        
        private void dje_zNRBRJTPLDM2S64QR97ZPQ_ejd(object sender, EventArgs args) {
            this.OnChanged(EventArgs.Empty);
        }
        
        private void dje_z2H2PRNFPTMR7GAL59ZU2V_ejd(object sender, EventArgs args) {
            this.OnChanged(EventArgs.Empty);
        }
        
        public bool ValidatePairs(System.Action onInvalid) {
            foreach (TypifiedTextPair pair in this.GetPairs()) {
                if (string.IsNullOrWhiteSpace(pair.Item1.Value)) {
                    if ((onInvalid != null)) {
                        onInvalid();
                    }
                    ControlFinder.jls(this.PairsItemsControl, pair, "col1");
                    MessageDialogs.fae(this.LocalizeText("Column name 1 is required!"), this);
                    return false;
                }
                if (((pair.Item2.Type == TypifiedTextType.Constant) 
                            && string.IsNullOrWhiteSpace(pair.Item2.Value))) {
                    if ((onInvalid != null)) {
                        onInvalid();
                    }
                    ControlFinder.jls(this.PairsItemsControl, pair, "col2");
                    MessageDialogs.fae(this.LocalizeText("Column name 2 is required!"), this);
                    return false;
                }
            }
            return true;
        }
        
        private void UpdateRemoveButton() {
            this.RemoveButton.IsEnabled = (this.PairsItemsControl.Items.Count > 1);
        }
        
        public Morph.CSContracts.Actions.TypifiedTextPairCollection GetPairs() {
            return ((Morph.CSContracts.Actions.TypifiedTextPairCollection)(this.PairsItemsControl.ItemsSource));
        }
        
        public void SetPairs(Morph.CSContracts.Actions.TypifiedTextPairCollection pairs) {
            this.PairsItemsControl.ItemsSource = null;
            this.PairsItemsControl.ItemsSource = pairs;
            this.UpdateRemoveButton();
        }
        
        public string InputText {
            get {
                return this.PairValueBox.Text;
            }
            set {
                this.PairValueBox.Text = value;
            }
        }
        
        public string RemoveButtonTooltip {
            get {
                return (this.RemoveButton.ToolTip as string);
            }
            set {
                this.RemoveButton.ToolTip = value;
            }
        }
        
        public string Title {
            get {
                return this.TitleText.Text;
            }
            set {
                this.TitleText.Text = value;
            }
        }
        
        public string Subtitle {
            get {
                return this.SubtitleText.Text;
            }
            set {
                this.SubtitleText.Text = value;
            }
        }
        
        public bool IsContentVisible {
            get {
                return (this.ContentGrid.Visibility == System.Windows.Visibility.Visible);
            }
            set {
                WpfUtil.SetVisibility(value, this.ContentGrid);
            }
        }
        
        public IEnumerable<string> GetSuggestions() {
            return this.suggestions;
        }
        
        public void SetSuggestions(IEnumerable<string> values) {
            this.suggestions = values;
            Morph.CSContracts.Actions.TypifiedTextPairCollection pairs = this.GetPairs();
            this.PairsItemsControl.ItemsSource = null;
            this.PairsItemsControl.ItemsSource = pairs;
        }
        
        public void AddChangedHandler(EventHandler handler) {
            EventHandler current;
            EventHandler observed = this.changed;
            do {
                current = observed;
                EventHandler combined = ((EventHandler)(System.Delegate.Combine(current, handler)));
                observed = System.Threading.Interlocked.CompareExchange(ref this.changed, combined, current);
            }
            while ((observed != current));
        }
        
        public void RemoveChangedHandler(EventHandler handler) {
            EventHandler current;
            EventHandler observed = this.changed;
            do {
                current = observed;
                EventHandler reduced = ((EventHandler)(System.Delegate.Remove(current, handler)));
                observed = System.Threading.Interlocked.CompareExchange(ref this.changed, reduced, current);
            }
            while ((observed != current));
        }
        
        protected void OnChanged(EventArgs args) {
            this.changed?.Invoke(this, args);
        }
        
        protected string LocalizeText(string text) {
            return Localizer.Localize(this, text) ?? string.Empty;
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/controls/pairedcolumnsselectorwithheader.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCodeAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.TemplateHost = ((CollapsiblePanel)(target));
                break;
            case 2:
                this.PairsItemsControl = ((HeaderedItemsControl)(target));
                break;
            case 3:
                this.ContentGrid = ((Grid)(target));
                break;
            case 4:
                this.TitleText = ((TextBlock)(target));
                break;
            case 5:
                this.SubtitleText = ((TextBlock)(target));
                break;
            case 6:
                this.RemoveButton = ((Morph.Controls.ImageButton)(target));
                break;
            case 7:
                this.PairValueBox = ((dje_zFCMAUD2ETDL3CWUXG7TRU23THQQA_ejd)(target));
                break;
            default:
                this.contentLoaded = true;
                break;
            }
        }
    }
}
