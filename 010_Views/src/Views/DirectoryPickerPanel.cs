/*
 * Wraps a directory picker with choose, cancel and action buttons, and turns their clicks into the
 * ActionRequested, CancelRequested and DirectoryChosen events for the owner to handle. The owner
 * supplies a CatalogItemList through SetViewModel, and its busy, cancel and execute states decide
 * which buttons are enabled. Button states are recomputed on load, in SetSelectedDirectory, and
 * whenever the owner calls UpdateButtonStates, since nothing here listens to the view model for
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class DirectoryPickerPanel : Grid
    {
        private CatalogItemList _viewModel;

        public DirectoryPickerPanel()
        {
            InitializeComponent();
            // The picker is initialised right after InitializeComponent creates it from markup.
            directoryPicker.Initialize();
        }

        public event EventHandler ActionRequested;

        public event EventHandler CancelRequested;

        public event ObjectEventHandler<CatalogDirectory> DirectoryChosen;

        public CatalogItemList GetViewModel()
        {
            return _viewModel;
        }

        public void SetViewModel(CatalogItemList viewModel)
        {
            _viewModel = viewModel;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateButtonStates();
        }

        public void UpdateButtonStates()
        {
            // With no view model, choose stays enabled (null is not true), while cancel and action
            // are disabled through the ?? false fallbacks.
            WpfUtil.EnableControls(GetViewModel()?.IsBusy() != true, new UIElement[] { chooseButton });
            WpfUtil.EnableControls(GetViewModel()?.CanCancel() ?? false, new UIElement[] { cancelButton });
            WpfUtil.EnableControls(GetViewModel()?.CanExecute() ?? false, new UIElement[] { actionButton });
        }

        private void OnActionClick(object sender, RoutedEventArgs e)
        {
            RaiseActionRequested(EventArgs.Empty);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            RaiseCancelRequested(EventArgs.Empty);
        }

        private void OnChooseClick(object sender, RoutedEventArgs e)
        {
            // A click with nothing selected raises no event.
            if (directoryPicker.HasSelection())
                OnDirectoryChosen(directoryPicker.GetSelectedDirectory());
        }

        public CatalogDirectory GetSelectedDirectory()
        {
            return directoryPicker.GetSelectedDirectory();
        }

        public void SetSelectedDirectory(CatalogDirectory directory)
        {
            directoryPicker.SetSelectedDirectory(directory);
            // Refreshes the buttons because the selection has changed.
            UpdateButtonStates();
        }

        public Guid? GetSelectedDirectoryId()
        {
            return directoryPicker.GetSelectedDirectoryId();
        }

        protected void RaiseActionRequested(EventArgs e)
        {
            ActionRequested?.Invoke(this, e);
        }

        protected void RaiseCancelRequested(EventArgs e)
        {
            CancelRequested?.Invoke(this, e);
        }

        protected void OnDirectoryChosen(ObjectEventArgs<CatalogDirectory> e)
        {
            DirectoryChosen?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the directory in ObjectEventArgs and raises DirectoryChosen with it.
        /// </summary>
        protected void OnDirectoryChosen(CatalogDirectory directory)
        {
            OnDirectoryChosen(new ObjectEventArgs<CatalogDirectory>(directory));
        }
    }
}
