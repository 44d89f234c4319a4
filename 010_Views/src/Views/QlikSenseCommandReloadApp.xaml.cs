/*
 * Editor view that links a reload-app command's PartialReload flag to a toggle control.
 * LoadFromCommand copies the flag into the toggle. ReportChanges compares the toggle with the
 * command before SaveToCommand writes the toggle back. Status events fill a text block that is
 * shown only while it holds text, and each update refreshes the host.
 */
using System;
using System.Windows;

using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Views
{
	/// <summary>
	/// Interaction logic for QlikSenseCommandReloadApp.xaml
	/// </summary>
	internal sealed partial class QlikSenseReloadAppView
	{
		public QlikSenseReloadAppView()
		{
			InitializeComponent();
		}

		public Morph.CSContracts.Commands.QlikSenseCommandReloadApp GetReloadCommand()
		{
			return (Morph.CSContracts.Commands.QlikSenseCommandReloadApp)this.GetCommand();
		}

		public override void LoadFromCommand()
		{
			SetPartialReload(this.GetReloadCommand().PartialReload);
		}

		public override void ReportChanges(ChangeRecorder e)
		{
			// A change is recorded only when the toggle differs from the command, and the
			// command's value is passed before the toggle's.
			if (this.GetReloadCommand().PartialReload != this.GetPartialReload())
			{
				e.AddChange(this.GetReloadCommand(), StringTable.Lookup(1419652727), this.GetReloadCommand().PartialReload, this.GetPartialReload());
			}
		}

		public override void SaveToCommand()
		{
			this.GetReloadCommand().PartialReload = this.GetPartialReload();
		}

		public override bool IsValid()
		{
			// The toggle cannot hold an invalid state, so this view always reports itself valid.
			return true;
		}

		public override void Dispose()
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override QlikServerDataConnector GetDataConnector()
		{
			return base.GetDataConnector();
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override void SetDataConnector(QlikServerDataConnector e)
		{
			base.SetDataConnector(e);
		}

		private void UpdateStatus()
		{
			// Empty status text collapses the block, and the host is refreshed so it reflects the
			// new layout.
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(StatusBlock.Text), new UIElement[] { StatusBlock });
			GetHost().Refresh();
		}

		private void OnStatusCleared(object e, EventArgs v)
		{
			StatusBlock.Text = string.Empty;
			UpdateStatus();
		}

		private void OnStatusChanged(object e, ValueChangedEventArgs v)
		{
			StatusBlock.Text = v.Value;
			UpdateStatus();
		}

		public bool GetPartialReload()
		{
			// .Value requires a non-null check state, which SetPartialReload always supplies.
			return this.ReloadToggle.IsChecked.Value;
		}

		public void SetPartialReload(bool v)
		{
			this.ReloadToggle.IsChecked = new bool?(v);
		}
	}
}
