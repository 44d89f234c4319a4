/*
 * Edits an AzureBlobStorageCommandCreateFolder command through three controls: a parent folder
 * path editor, a folder name editor and a selector for the folder-exists option. ShowProperties
 * copies the command's values into the controls, and GetPropertyChanges reports to a
 * ChangeCollector each control value that differs from the command. Apply then writes all three
 * values back. The command comes from the base class through jmu and is cast on every access. The
 * controls are bound to fields by Connect while InitializeComponent loads the markup.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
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
	internal sealed class AzureCreateFolderEditor : CommandEditorBase, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// InitializeComponent must run first, because it fills the control fields through Connect;
		/// xxs and xxb on a field that is still null would throw. The parent path editor's xxb gets
		/// an image source, a localized text and the async callback jmx.
		/// </summary>
		public AzureCreateFolderEditor(global::Morph.CSContracts.Commands.AzureBlobStorageCommandCreateFolder b) : base(b)
		{
			this.InitializeComponent();
			this.ParentFolderPathTextBox.xxs();
			this.ParentFolderPathTextBox.xxb(global::Morph.Global.GetImageSource(LocalizedText.htr(-1438940998)), LocalizedText.htr(-1438995913), new Func<string, Task<string>>(this.jmx));
			this.FolderNameTextBox.xxs();
			this.ExistsOptionSelector.antz<FailDoNothingOption>(null);
		}

		public global::Morph.CSContracts.Commands.AzureBlobStorageCommandCreateFolder GetCommand()
		{
			return (global::Morph.CSContracts.Commands.AzureBlobStorageCommandCreateFolder)this.jmu();
		}

		/// <summary>
		/// The path and name pass through Clone before they reach the editors. RefreshControls runs
		/// only after all three controls are set.
		/// </summary>
		public override void ShowProperties()
		{
			this.SetParentFolderPath(this.GetCommand().ParentFolderPath.Clone());
			this.SetFolderName(this.GetCommand().FolderName.Clone());
			this.SetFolderExistsOption(this.GetCommand().FolderExistsOption);
			this.RefreshControls();
		}

		/// <summary>
		/// Each property is checked on its own, and jeu is called only for those that differ. Its
		/// arguments are the command, a localized label, the command's current value, then the
		/// control's value.
		/// </summary>
		public override void GetPropertyChanges(ChangeCollector b)
		{
			if (!this.GetParentFolderPath().Equals(this.GetCommand().ParentFolderPath))
			{
				b.jeu(this.GetCommand(), LocalizedText.htr(-1438995780), this.GetCommand().ParentFolderPath, this.GetParentFolderPath());
			}
			if (!this.GetFolderName().Equals(this.GetCommand().FolderName))
			{
				b.jeu(this.GetCommand(), LocalizedText.htr(-1438931821), this.GetCommand().FolderName, this.GetFolderName());
			}
			if (this.GetFolderExistsOption() != this.GetCommand().FolderExistsOption)
			{
				b.jeu(this.GetCommand(), LocalizedText.htr(-1438995819), this.GetCommand().FolderExistsOption, this.GetFolderExistsOption());
			}
		}

		/// <summary>
		/// All three values are written back whether they changed or not.
		/// </summary>
		public override void Apply()
		{
			this.GetCommand().ParentFolderPath = this.GetParentFolderPath();
			this.GetCommand().FolderName = this.GetFolderName();
			this.GetCommand().FolderExistsOption = this.GetFolderExistsOption();
		}

		public override void RefreshControls()
		{
			this.ParentFolderPathTextBox.xxd(this.jmz());
		}

		private TypifiedText GetParentFolderPath()
		{
			return this.ParentFolderPathTextBox.TypifiedText;
		}

		private void SetParentFolderPath(TypifiedText b)
		{
			this.ParentFolderPathTextBox.xxn(b, this.jmw());
		}

		private TypifiedText GetFolderName()
		{
			return this.FolderNameTextBox.TypifiedText;
		}

		private void SetFolderName(TypifiedText b)
		{
			this.FolderNameTextBox.xxn(b, this.jmw());
		}

		/// <summary>
		/// SelectedIndex is cast straight to the enum, so the selector's item order must match the
		/// enum's numeric values: index 1 gives the member whose value is 1. With no selection, the
		/// index of -1 casts to -1.
		/// </summary>
		private FailDoNothingOption GetFolderExistsOption()
		{
			return (FailDoNothingOption)this.ExistsOptionSelector.SelectedIndex;
		}

		/// <summary>
		/// Does the reverse of GetFolderExistsOption: the enum's numeric value becomes the selected
		/// index.
		/// </summary>
		private void SetFolderExistsOption(FailDoNothingOption b)
		{
			this.ExistsOptionSelector.SelectedIndex = (int)b;
		}

		#region XAML stuff
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			System.Uri resourceLocator = new System.Uri(LocalizedText.htr(-1438994495), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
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
				this.ParentFolderPathTextBox = (ParameterEditor2)d;
				return;
			case 2:
				this.FolderNameTextBox = (ParameterEditor2)d;
				return;
			case 3:
				this.ExistsOptionSelector = (EnumComboBox2)d;
				return;
			}
			this._contentLoaded = true;
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
		internal global::System.Delegate CreateEventDelegate(global::System.Type b, string d)
		{
			return global::System.Delegate.CreateDelegate(b, this, d);
		}

		internal ParameterEditor2 ParentFolderPathTextBox;

		internal ParameterEditor2 FolderNameTextBox;

		internal EnumComboBox2 ExistsOptionSelector;

		private bool _contentLoaded;
		#endregion
	}
}
