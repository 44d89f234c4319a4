using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Morph.Controls;

namespace Views
{
    internal sealed partial class ParametersDialog : IComponentConnector, IStyleConnector
    {
        internal StackPanel EmptyMessagePanel;
        internal ScrollContainer ParameterListHost;
        internal HeaderedItemsControl ParameterList;
        internal ImageButton RemoveParameterButton;
        internal ActionButton RevertButton;
        internal ActionButton ApplyButton;
        internal Button OkButton;
        private bool loaded;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (loaded)
                return;
            loaded = true;
            var uri = new System.Uri("UserInterfaceControls/Forms/ParametersWindow.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, uri);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    EmptyMessagePanel = (System.Windows.Controls.StackPanel)target;
                    return;
                case 2:
                    ParameterListHost = (ScrollContainer)(target);
                    return;
                case 3:
                    ParameterList = (System.Windows.Controls.HeaderedItemsControl)(target);
                    return;
                case 4:
                    RemoveParameterButton = (Morph.Controls.ImageButton)(target);
                    return;
                case 6:
                    RevertButton = (ActionButton)(target);
                    return;
                case 7:
                    ApplyButton = (ActionButton)(target);
                    return;
                case 8:
                    OkButton = (System.Windows.Controls.Button)target;
                    return;
                default:
                    loaded = true;
                    return;
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 5)
            {
                ((System.Windows.Controls.TextBox)(target)).TextChanged += (sender, e) =>
                {
                    try
                    {
                        updateControl();
                    }
                    catch (Exception ex)
                    {
                        ShowError(ex, null);
                    }
                };
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        internal Delegate CreateHandler(Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
    }
}
