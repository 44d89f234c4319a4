/*
 * Panel around a directory tree that loads the directories when the panel is built and turns Add,
 * Remove and Rename clicks into AddRequested, RemoveRequested and RenameRequested events, leaving
 * the actual work to subscribers. The Add and Remove buttons are enabled from a permission source
 * supplied by the owner. UpdateButtonStates runs when the panel loads and after each
 * SetSelectedDirectory, so a source assigned later takes effect only at the next of those calls or
 * an explicit UpdateButtonStates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;

namespace Editors {
	/// <summary>
	/// Interaction logic for ConfigSourceCombo.xaml
	/// </summary>
	internal sealed partial class CatalogDirectoryPanel : Grid {
		private DirectoryPermissionSource _permissionSource;

		public CatalogDirectoryPanel() {
			InitializeComponent();
			this.DirectoryTree.LoadDirectories();
		}

		public DirectoryPermissionSource GetPermissionSource() {
			return _permissionSource;
		}

		/// <summary>
		/// Only stores the source; the buttons keep their current state until UpdateButtonStates
		/// runs.
		/// </summary>
		public void SetPermissionSource(DirectoryPermissionSource permissionSource) {
			_permissionSource = permissionSource;
		}

		#region Event Handling/Execution

		private void OnPanelLoaded(object sender, RoutedEventArgs e) {
			UpdateButtonStates();
		}

		private void OnAddClick(object sender, RoutedEventArgs e) {
			RaiseAddRequested(EventArgs.Empty);
		}

		private void OnRemoveClick(object sender, RoutedEventArgs e) {
			RaiseRemoveRequested(EventArgs.Empty);
		}

		/// <summary>
		/// With no selected directory the click does nothing; otherwise the selection travels in
		/// the event args.
		/// </summary>
		private void OnRenameClick(object sender, RoutedEventArgs e) {
			if (this.DirectoryTree.HasSelectedDirectory())
				RaiseRenameRequested(this.DirectoryTree.GetSelectedDirectory());
		}

		#endregion

		public void UpdateButtonStates() {
			// A null permission source counts as no permission, so ?? false leaves the button
			// disabled.
			WpfUtil.EnableControls(GetPermissionSource()?.CanRemove() ?? false, new UIElement[] { RemoveButton });
			WpfUtil.EnableControls(GetPermissionSource()?.CanAdd() ?? false, new UIElement[] { AddButton });
		}

		public CatalogDirectory GetSelectedDirectory() {
			return this.DirectoryTree.GetSelectedDirectory();
		}

		public void SetSelectedDirectory(CatalogDirectory directory) {
			this.DirectoryTree.SetSelectedDirectory(directory);
			UpdateButtonStates();
		}

		public Guid? GetSelectedDirectoryId() {
			return this.DirectoryTree.GetSelectedDirectoryId();
		}

		public event EventHandler AddRequested;
		public event EventHandler RemoveRequested;
		public event ObjectEventHandler<CatalogDirectory> RenameRequested;

		protected void RaiseAddRequested(EventArgs e) {
			AddRequested?.Invoke(this, e);
		}

		protected void RaiseRemoveRequested(EventArgs e) {
			RemoveRequested?.Invoke(this, e);
		}

		protected void RaiseRenameRequested(ObjectEventArgs<CatalogDirectory> e) {
			RenameRequested?.Invoke(this, e);
		}

		/// <summary>
		/// Wraps the directory in ObjectEventArgs and passes it on to the overload above.
		/// </summary>
		protected void RaiseRenameRequested(CatalogDirectory directory) {
			RaiseRenameRequested(new ObjectEventArgs<CatalogDirectory>(directory));
		}
	}
}
