/*
 * Modal dialog that lets the user choose a subset of tags. SelectTags is the entry point: it sets
 * the full list before showing the window, OnLoaded fills the selector using each tag's display
 * name, and OK closes the window only when validation passes. The selection is then read back as
 * SelectableTag objects. SelectTags returns whether the user confirmed, and selectedTags stays
 * empty otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Interop
{
    internal sealed partial class TagSelectionDialog : DialogWindowBase
    {
        private List<SelectableTag> tags = new List<SelectableTag>();

        public TagSelectionDialog()
        {
            InitializeComponent();
        }

        public List<SelectableTag> GetTags()
        {
            return this.tags;
        }

        public void SetTags(List<SelectableTag> tags)
        {
            this.tags = tags;
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // After base initialization, the window switches to manual sizing with a resize grip.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            this.InitializeNameSelector();
        }

        private void InitializeNameSelector()
        {
            // Each tag is paired with its DisplayName and carried as the object itself, so the
            // selected items cast back later. The empty list means nothing starts selected.
            this.TagSelector.InitializeWithTags(this.GetTags().Select(t => new Tuple<string, object>(t.DisplayName, t)), new List<Tuple<string, object>>(), true);
        }

        private bool IsValid()
        {
            return this.TagSelector.Validate(null);
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            // A failed validation leaves the dialog open.
            if (!this.IsValid())
            {
                return;
            }

            this.DialogResult = true;
        }

        private List<SelectableTag> GetTagSelectorTags()
        {
            // The cast holds because every item was supplied as a SelectableTag.
            return this.TagSelector.SelectedTags.Cast<SelectableTag>().ToList();
        }

        public static bool SelectTags(List<SelectableTag> allTags, out List<SelectableTag> selectedTags, Window owner)
        {
            selectedTags = new List<SelectableTag>();
            var window = new TagSelectionDialog();
            window.SetTags(allTags);
            window.Owner = owner;
            // The result is false unless OkButtonClick set DialogResult to true.
            var outcome = window.ShowDialog().Value;
            if (outcome)
            {
                selectedTags = window.GetTagSelectorTags();
            }

            return outcome;
        }
    }
}
