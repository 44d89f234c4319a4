/*
 * Wraps a vertical, non-focusable option list that CreateContent creates, and exposes the list's
 * options, selection and enabled state through members that pass straight through to it. When the
 * list raises SourceChanged, this view first calls UpdateState and then raises its own
 * SourceChanged. The pass-through members dereference the list field, so CreateContent must have
 * run before any of them is used.
 */
namespace Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    internal sealed class OptionView : ToggleOption
    {
        private ConflictHandler optionList;

        public OptionView()
        {
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            optionList.SelectedIndex = SelectedOptionIndex;
        }

        protected override UIElement CreateContent()
        {
            optionList = new ConflictHandler
            {
                Focusable = false,
                Orientation = Orientation.Vertical
            };
            // The inner event's sender and arguments are dropped, so subscribers to this view
            // always receive this view as sender and EventArgs.Empty as arguments.
            optionList.SourceChanged += (sender, e) =>
            {
                UpdateState();
                OnSourceChanged(EventArgs.Empty);
            };
            return optionList;
        }

        public bool GetListEnabled()
        {
            return optionList.IsEnabled;
        }

        public void SetListEnabled(bool enabled)
        {
            optionList.IsEnabled = enabled;
        }

        public void AddOption(string option)
        {
            optionList.AddOption(option);
        }

        public void ClearOptions()
        {
            optionList.ClearOptions();
        }

        public string Options
        {
            get
            {
                return optionList.Options;
            }
            set
            {
                optionList.Options = value;
            }
        }

        public int SelectedOptionIndex
        {
            get
            {
                return optionList.SelectedIndex;
            }
            set
            {
                optionList.SelectedIndex = value;
            }
        }

        public bool AddOptionPair(string first, string second)
        {
            return optionList.AddOptionPair(first, second);
        }

        public string SelectedOptionText
        {
            get
            {
                return optionList.GetOptionText(optionList.SelectedIndex);
            }
            set
            {
                // The new selection is whatever index IndexOfOption returns for the text, so the
                // outcome for text that matches no option depends entirely on that method.
                optionList.SelectedIndex = optionList.IndexOfOption(value);
            }
        }

        public event EventHandler SourceChanged;

        protected void OnSourceChanged(EventArgs e)
        {
            SourceChanged?.Invoke(this, e);
        }
    }
}
