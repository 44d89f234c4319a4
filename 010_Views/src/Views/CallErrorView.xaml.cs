using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Views
{
    /// <summary>
    /// Interaction logic for CallErrorView.xaml
    /// </summary>
    internal sealed partial class CallErrorView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private Morph.CSContracts.Errors.CallError callError;
        private string outputFolder = string.Empty;
        private Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>> completed;

        public CallErrorView()
        {
            this.InitializeComponent();
        }
        public CallErrorView(Morph.CSContracts.Errors.CallError callError) : this()
        {
            this.callError = callError;
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.callError.HasParameters, new System.Windows.UIElement[]
            {
                this.messageText,
                this.detailsView
            });
            if (this.callError.HasParameters)
            {
                this.parameterList.ItemsSource = this.callError.Parameters;
                string fileName = System.IO.Path.GetFileName(this.callError.SubProjectPath);
                this.messageText.Text = string.Format(this.messageText.Text, fileName);
            }
        }
        public string GetOutputFolder()
        {
            return this.outputFolder;
        }
        public void SetOutputFolder(string folder)
        {
            this.outputFolder = folder;
        }
        private void dje_q2FLZRFNM9BTNK2KPZJESVEDT7A_ejd(object sender, System.Windows.RoutedEventArgs args)
        {
            string text = string.Empty;
            if (this.callError.HasParameters)
            {
                Morph.CSContracts.InputState.InputState inputState = new Morph.CSContracts.InputState.InputState();
                foreach (Parameter parameter in this.callError.Parameters)
                {
                    if (parameter.ResultOverride != Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.Cell>.None)
                    {
                        inputState.Parameters.Add(new Morph.CSContracts.InputState.InputParameter(parameter.Name, parameter.ResultOverride.Value));
                    }
                }
                if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(inputState.Parameters))
                {
                    string path = System.IO.Path.Combine(this.GetOutputFolder(), System.Guid.NewGuid().ToString() + ".csv");
                    inputState.SaveFile(path);
                    text = "--parameters " + Morph.CSContracts.Util.StringUtil.WrapIfContains(path, " ", "\"");
                }
            }
            this.OnConfirmed(this.callError.SubProjectPath, text);
        }
        public void AddCompletedHandler(Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>> handler)
        {
            Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>> obj;
            Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>> objectEventHandler = this.completed;
            do
            {
                obj = objectEventHandler;
                Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>> value = (Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>>)System.Delegate.Combine(obj, handler);
                objectEventHandler = System.Threading.Interlocked.CompareExchange(ref this.completed, value, obj);
            }
            while ((object)objectEventHandler != obj);
        }
        public void RemoveCompletedHandler(Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>> handler)
        {
            Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>> obj;
            Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>> objectEventHandler = this.completed;
            do
            {
                obj = objectEventHandler;
                Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>> value = (Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>>)System.Delegate.Remove(obj, handler);
                objectEventHandler = System.Threading.Interlocked.CompareExchange(ref this.completed, value, obj);
            }
            while ((object)objectEventHandler != obj);
        }
        protected void OnCompleted(Morph.CSContracts.ObjectEventArgs<System.Tuple<string, string>> e)
        {
            Morph.CSContracts.ObjectEventHandler<System.Tuple<string, string>> objectEventHandler = this.completed;
            if (objectEventHandler != null)
            {
                objectEventHandler(this, e);
            }
        }
        protected void OnConfirmed(string projectPath, string arguments)
        {
            this.OnCompleted(new Morph.CSContracts.ObjectEventArgs<System.Tuple<string, string>>(new System.Tuple<string, string>(projectPath, arguments)));
        }
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            bool contentLoaded = this.contentLoaded;
            if (contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph.Server.Sdk;component/editing/run-project-l-editor.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate BindHandler(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.messageText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 2:
                    this.detailsView = ((AutoScrollViewer)(target));
                    return;
                case 3:
                    this.parameterList = ((System.Windows.Controls.ItemsControl)(target));
                    return;
                case 4:
                    this.confirmButton = ((IconTextItem)(target));
                    return;
            }
            this.contentLoaded = true;
        }

        internal System.Windows.Controls.TextBlock messageText;

        internal AutoScrollViewer detailsView;

        internal System.Windows.Controls.ItemsControl parameterList;

        internal IconTextItem confirmButton;

        private bool contentLoaded;
    }
}
