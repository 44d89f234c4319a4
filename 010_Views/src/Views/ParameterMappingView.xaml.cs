using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed class ParameterMappingView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private CommandExecutionContext changeSink;

        private Morph.CSContracts.Transformations.ActionBase action;

        private Morph.CSContracts.Project project;

        private System.EventHandler changed;

        internal System.Windows.Controls.HeaderedItemsControl ParameterList;

        internal System.Windows.Controls.TextBlock StatusText;

        internal IconTextItem ApplyButton;

        private bool contentLoaded;

        public ParameterMappingView()
        {
            this.InitializeComponent();
            this.ParameterList.ItemContainerGenerator.StatusChanged += new System.EventHandler((object sender, System.EventArgs args) =>
            {
                if (this.ParameterList.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    return;
                }
                foreach (IterationParameter item in ((System.Collections.IEnumerable)this.ParameterList.Items))
                {
                    IterationParameter parameter = item;
                    WpfUtil.FindItemControl<MissableComboBox>(this.ParameterList, parameter, ResourceStrings.Lookup(1419657006), true).Initialize(ParameterMappingView.GetParameterNames(this.project, parameter.ParameterName), parameter.ParameterName);
                    WpfUtil.FindItemControl<TypifiedParameterEditor>(this.ParameterList, parameter, ResourceStrings.Lookup(1419657159), true).SetChoices(ClipboardHelper.Format(this.GetAction().FirstInput, parameter.Value.Value));
                }
                return;
            });
            ((INotifyCollectionChanged)this.ParameterList.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnItemsChanged);
        }

        public CommandExecutionContext GetChangeSink()
        {
            return this.changeSink;
        }

        public void SetChangeSink(CommandExecutionContext sink)
        {
            this.changeSink = sink;
        }

        public Morph.CSContracts.Transformations.ActionBase GetAction()
        {
            return this.action;
        }

        public void SetAction(Morph.CSContracts.Transformations.ActionBase value)
        {
            this.action = value;
        }

        private void OnItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                this.UpdateAddEnabled();
            }
        }

        public static System.Collections.Generic.IEnumerable<string> GetParameterNames(Morph.CSContracts.Project sourceProject, string currentName)
        {
            if (sourceProject != null)
            {
                return sourceProject.Parameters.ExceptCalculated().Names;
            }
            return new string[] { currentName };
        }

        private void dje_qX47FYXB2HQJ68FY6M5UGLM9ULQ_ejd(object sender, System.Windows.RoutedEventArgs args)
        {
            this.GetParameters().Add(new IterationParameter());
            this.GetChangeSink().lbx();
            this.RaiseChanged(System.EventArgs.Empty);
        }

        private void dje_qT4ZQA7RTUTA56392ZU8ZS239S4FTJ8PGYD3GWHR9EUKG6KHLPTQA_ejd(object sender, System.Windows.RoutedEventArgs args)
        {
            Morph.Controls.ImageButton button = (Morph.Controls.ImageButton)sender;
            this.GetParameters().Remove((IterationParameter)button.Tag);
            this.GetChangeSink().lbx();
            this.RaiseChanged(System.EventArgs.Empty);
        }

        private void dje_q2ZZCV5XRJQ62URRNNDR84KMP5FFFQEVUB4X9BN8RDDJKLDKJ7TCC5BHBAM4FEYUW4XBB69G78U3NE_ejd(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            this.UpdateNote((Morph.Controls.MissableComboBox)sender);
            this.RaiseChanged(System.EventArgs.Empty);
        }

        private void dje_qQLZP3E65NQYEH4ZD49E49YQK2SQB99QJBWDVVC2X3T54XLAQWBYQ_ejd(object sender, System.EventArgs args)
        {
            this.RaiseChanged(System.EventArgs.Empty);
        }

        private System.Windows.Controls.Control FindParameterControl(string name)
        {
            string target = name;
            IterationParameter parameter = System.Linq.Enumerable.First<IterationParameter>(this.GetParameters(), (IterationParameter candidate) =>
            {
                return candidate.ParameterName == target;
            });
            return WpfUtil.FindItemControl<MissableComboBox>(this.ParameterList, parameter, ResourceStrings.Lookup(1419657006), false);
        }

        public void UpdateAddEnabled()
        {
            object currentAction = this.GetAction();
            this.ApplyButton.IsEnabled = currentAction != null && this.GetAction().IsFirstInputCalculated && this.project != null && this.ParameterList.Items.Count < this.project.Parameters.ExceptCalculated().Count;
        }

        public void SetProject(Morph.CSContracts.Project value)
        {
            this.project = value;
            this.StatusText.Text = ResourceStrings.Lookup(1419666279);
            object obj = this.project;
            if (obj != null)
            {
                System.Windows.Controls.TextBlock statusText = this.StatusText;
                statusText.Text = statusText.Text + ResourceStrings.Lookup(1419664015) + this.project.FileName;
            }
        }

        public void ReloadParameters()
        {
            this.SetParameters(new IterationParameterCollection());
            HashSet<string> fieldNames = null;
            if (this.GetAction().IsFirstInputCalculated)
            {
                fieldNames = new HashSet<string>(this.GetAction().FirstInput.Dataset.FieldNames);
            }
            foreach (string current in this.project.Parameters.ExceptCalculated().Names)
            {
                string column = string.Empty;
                if (fieldNames != null && fieldNames.Contains(current))
                {
                    column = current;
                }
                this.GetParameters().Add(new IterationParameter(current, column));
            }
            if (this.GetChangeSink() != null)
            {
                this.GetChangeSink().lbx();
            }
            this.UpdateAddEnabled();
        }

        private void UpdateNote(Morph.Controls.MissableComboBox comboBox)
        {
            IterationParameter parameter = (IterationParameter)comboBox.Tag;
            this.UpdateNote(comboBox, parameter);
        }

        private void UpdateNote(Morph.Controls.MissableComboBox comboBox, IterationParameter parameter)
        {
            NoteTextBlock note = WpfUtil.FindItemControl<NoteTextBlock>(this.ParameterList, parameter, ResourceStrings.Lookup(1419657168), true);
            note.Note = string.Empty;
            object obj = this.project;
            if (obj != null)
            {
                Morph.CSContracts.Parameters.Parameter projectParameter = this.project.Parameters.FindByName(parameter.ParameterName);
                object obj2 = projectParameter;
                if (obj2 != null)
                {
                    note.Note = projectParameter.Note;
                }
            }
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(note.Note), new System.Windows.UIElement[]
            {
                note
            });
            if (this.GetChangeSink() != null)
            {
                this.GetChangeSink().lbx();
            }
        }

        public bool Validate()
        {
            foreach (IterationParameter parameter in ((System.Collections.ObjectModel.Collection<IterationParameter>)this.GetParameters()))
            {
                if (string.IsNullOrWhiteSpace(parameter.ParameterName))
                {
                    ItemHighlighter.Highlight(this.ParameterList, parameter, ResourceStrings.Lookup(1419657006));
                    MessageService.ShowError(ResourceStrings.Lookup(1419667524), null);
                    return false;
                }
                if (HelperUtil.IsOneOf(parameter.Value.Type, new object[]
						{
							TypifiedTextType.Column,
							TypifiedTextType.Parameter
						}) && string.IsNullOrWhiteSpace(parameter.Value.Value))
                {
                    ItemHighlighter.Highlight(this.ParameterList, parameter, ResourceStrings.Lookup(1419657159));
                    MessageService.ShowError(((parameter.Value.Type == TypifiedTextType.Column) ? ResourceStrings.Lookup(1419664905) : ResourceStrings.Lookup(1419666279)) + ResourceStrings.Lookup(1419657186), null);
                    return false;
                }
            }
            if (!ValidationHelper.ValidateAll(this.GetParameters().ParameterNames, new System.Func<string, System.Windows.Controls.Control>(this.FindParameterControl), ResourceStrings.Lookup(1419657212), null))
            {
                return false;
            }
            return true;
        }

        public IterationParameterCollection GetParameters()
        {
            return (IterationParameterCollection)this.ParameterList.ItemsSource;
        }

        public void SetParameters(Morph.CSContracts.Transformations.IterationParameterCollection parameters)
        {
            this.ParameterList.ItemsSource = null;
            this.ParameterList.ItemsSource = parameters;
            this.UpdateAddEnabled();
        }

        public void AddChangedHandler(System.EventHandler handler)
        {
            System.EventHandler current = this.changed;
            System.EventHandler previous;
            do
            {
                previous = current;
                System.EventHandler combined = (System.EventHandler)System.Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changed, combined, previous);
            }
            while (current != previous);
        }

        public void RemoveChangedHandler(System.EventHandler handler)
        {
            System.EventHandler current = this.changed;
            System.EventHandler previous;
            do
            {
                previous = current;
                System.EventHandler remaining = (System.EventHandler)System.Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changed, remaining, previous);
            }
            while (current != previous);
        }

        protected void RaiseChanged(System.EventArgs args)
        {
            if (this.changed != null)
            {
                this.changed(this, args);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0"), System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(ResourceStrings.Lookup(1419657110), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0"), System.Diagnostics.DebuggerNonUserCode]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0"), System.Diagnostics.DebuggerNonUserCode, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                this.ParameterList = (System.Windows.Controls.HeaderedItemsControl)target;
                return;
            case 2:
                this.StatusText = (System.Windows.Controls.TextBlock)target;
                return;
            case 3:
                this.ApplyButton = (IconTextItem)target;
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
    }
}
