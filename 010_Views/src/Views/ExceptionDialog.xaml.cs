namespace Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions.Verify;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.PdfReporting;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Parameters;
    using Morph.Properties;
    using Morph.Server.Sdk.Model;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Resources;
    
    
    /// <summary>
    /// Interaction logic for ExceptionDialog.xaml
    /// </summary>
    internal sealed partial class ExceptionDialog : DialogWindowBase
    {
        
        private System.Exception exception;

        /// <summary>
        /// ExceptionDialog constructor
        /// </summary>
        public ExceptionDialog()
        {
            this.InitializeComponent();
        }
        
        public System.Exception GetException()
        {
            return this.exception;
        }
        
        private void SetException(System.Exception value)
        {
            this.exception = value;
        }
        
        /// <summary>
        /// inherited
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.ReadLocationAndSize();
        }
        
        /// <summary>
        /// inherited
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.SaveLocationAndSize();
            base.OnClosing(e);
        }
        
        private void OnReportButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.reporter.ReportException(this.GetException());
        }
        
        public string Message
        {
            get
            {
                return this.messageBox.Text;
            }
            set
            {
                this.messageBox.Text = value;
            }
        }
        
        private void ReadLocationAndSize()
        {
            Morph.Wpf.Common.Utils.ConfigurationUtil.ReadWindowLocationAndSize(this, Morph.Global.Configuration.ExceptionDialogLocationAndSize);
        }
        
        private void SaveLocationAndSize()
        {
            Morph.Wpf.Common.Utils.ConfigurationUtil.SaveWindowLocationAndSize(this, Morph.Global.Configuration.ExceptionDialogLocationAndSize);
        }
        
        public static void ShowException(System.Exception exception, string message, System.Windows.Window owner)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
            ExceptionDialog dialog = new ExceptionDialog();
            dialog.SetException(exception);
            dialog.Message = message;
            System.Windows.Window actualOwner = owner;
            if (((owner != null) 
                        && ((owner.IsLoaded == false) 
                        || (owner.IsVisible == false))))
            {
                actualOwner = null;
            }
            if ((actualOwner != null))
            {
                try
                {
                    dialog.Owner = actualOwner;
                }
                catch
                {
                }
            }
            dialog.ShowDialog();
        }
        
        public static void ShowException(System.Exception exception, System.Windows.Window owner)
        {
            ExceptionDialog.ShowException(exception, string.Empty, owner);
        }
    }
}
