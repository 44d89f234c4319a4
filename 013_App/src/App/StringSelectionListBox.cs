using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
namespace App
{
    internal sealed class StringSelectionListBox : ListBox, IComponentConnector
    {
        private bool contentLoaded;
        public StringSelectionListBox()
        {
            this.InitializeComponent();
        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (this.InputHitTest(e.GetPosition(this)) is ScrollViewer)
            {
                this.UnselectAll();
            }
            base.OnMouseDown(e);
        }
        public List<string> GetSelectedValues()
        {
            return (from fo item in base.SelectedItems.Cast<fo>()
                    select item.bit).ToList<string>();
        }
        public void SetSelectedValues(List<string> values)
        {
            List<fo> list = base.Items.Cast<fo>().ToList<fo>();
            foreach (string expectedValue in values)
            {
                fo item = list.SingleOrDefault((fo candidate) => candidate.bit == expectedValue);
                if (item != null)
                {
                    base.SelectedItems.Add(item);
                }
            }
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri uri = new Uri(ResourceText.aqa(1453155313), UriKind.Relative);
            Application.LoadComponent(this, uri);
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            this.contentLoaded = true;
        }
    }
}
