/*
 * Edits a SharePointCommandUploadFiles command through two controls. One is a combo box for the
 * file-list column, filled from the action's first input. The other is a remote folder path
 * editor. ShowProperties loads the controls from the command, GetPropertyChanges reports to a
 * ChangeCollector each value that differs, and Apply writes both values back. The command comes
 * from the base class through hvf and is cast on every access.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Morph.Wpf.Common.Controls;

using Morph.Wpf.Common.Utils;
using Morph.CSContracts.ExtendedTypes;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.Server.Sdk.Helper;
using Morph.CSContracts.ErrorHandling;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Util;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Results;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Web;

namespace Views
{
	internal sealed class SharePointUploadFilesEditor : SharePointEditorBase, System.Windows.Markup.IComponentConnector
	{
		#region Constructors


		/// <summary>
		/// InitializeComponent must come first, because the editor field is set during Connect. The
		/// callback given to xxa calls hvi with both flags false.
		/// </summary>
		public SharePointUploadFilesEditor(global::Morph.CSContracts.Commands.SharePointCommandUploadFiles b) : base(b)
		{
			this.InitializeComponent();
			this.RemoteFolderPathTextBox.xxs();
			this.RemoteFolderPathTextBox.xxa(global::Morph.Global.GetImageSource(LocalizedText.htr(-1438940998)), LocalizedText.htr(-1438940960), new Func<string, string>((string d) => this.hvi(d, false, false)));
		}
		#endregion Constructors


		public global::Morph.CSContracts.Commands.SharePointCommandUploadFiles GetCommand()
		{
			return (global::Morph.CSContracts.Commands.SharePointCommandUploadFiles)this.hvf();
		}

		#region Interface implementation
		public override void ShowProperties()
		{
			// The column panel is shown only when the first input is not calculated. The combo box
			// gets the known column names of the first input, cast to MetaDataset, together with
			// the command's current column name, which is also passed as the value to select.
			global::Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!((global::Morph.CSContracts.Actions.ActionBase)base.Action).IsFirstInputCalculated, new global::System.Windows.UIElement[]
			{
				this.FileListColumnPanel
			});
			this.FileListColumnComboBox.wsx(global::Morph.CSContracts.MetaDataset.GetKnownColumnNames((global::Morph.CSContracts.MetaDataset)((global::Morph.CSContracts.Actions.ActionBase)base.Action).FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
			this.SetRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
			this.RefreshControls();
		}
		/// <summary>
		/// The column name uses string inequality, which compares values, while the path uses
		/// Equals. Each change goes to jeu with the old value before the new one.
		/// </summary>
		public override void GetPropertyChanges(ChangeCollector b)
		{
			if (this.GetFileListColumnName() != this.GetCommand().FileListColumnName)
			{
				b.jeu(this.GetCommand(), LocalizedText.htr(-1438998365), this.GetCommand().FileListColumnName, this.GetFileListColumnName());
			}
			if (!this.GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath))
			{
				b.jeu(this.GetCommand(), LocalizedText.htr(-1438995528), this.GetCommand().RemoteFolderPath, this.GetRemoteFolderPath());
			}
		}
		/// <summary>
		/// Both values are written back unconditionally.
		/// </summary>
		public override void Apply()
		{
			this.GetCommand().FileListColumnName = this.GetFileListColumnName();
			this.GetCommand().RemoteFolderPath = this.GetRemoteFolderPath();
		}


		public override void RefreshControls()
		{
			this.RemoteFolderPathTextBox.xxd(this.hvj());
		}
		#endregion Interface implementation

		private string GetFileListColumnName()
		{
			return this.FileListColumnComboBox.SelectedValue;
		}

		private TypifiedText GetRemoteFolderPath()
		{
			return this.RemoteFolderPathTextBox.TypifiedText;
		}

		private void SetRemoteFolderPath(TypifiedText b)
		{
			this.RemoteFolderPathTextBox.xxn(b, this.hvh());
		}

		#region XAML Stuff

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			System.Uri resourceLocator = new System.Uri(LocalizedText.htr(-1438978337), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
		internal global::System.Delegate CreateEventDelegate(global::System.Type b, string d)
		{
			return global::System.Delegate.CreateDelegate(b, this, d);
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		void global::System.Windows.Markup.IComponentConnector.Connect(int b, object d)
		{
			// Markup ids 1 to 3 go to the matching control fields. Any other id only sets
			// _contentLoaded.
			switch (b)
			{
			case 1:
				this.FileListColumnPanel = (ExcludedFieldsPanel)d;
				return;
			case 2:
				this.FileListColumnComboBox = (KnownColumnNamesComboBox)d;
				return;
			case 3:
				this.RemoteFolderPathTextBox = (ParameterEditor2)d;
				return;
			}
			this._contentLoaded = true;
		}

		internal ExcludedFieldsPanel FileListColumnPanel;
		internal KnownColumnNamesComboBox FileListColumnComboBox;
		internal ParameterEditor2 RemoteFolderPathTextBox;

		private bool _contentLoaded;
		#endregion XAML Stuff
	}
}
