/*
 * Edits a Dropbox delete-file command's remote path and file-not-found option. LoadValues copies
 * the command's values into the two controls, CollectChanges registers each value that differs
 * from the command's current one with the change tracker, and ApplyValues writes both back to the
 * command. The edited state lives in the controls and is reached through the two private
 * properties.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Variables;
using Morph.Engine;
using System;
using System.Windows;
namespace Editors
{
	internal sealed partial class DropboxDeleteFilePage : CommandViewBase
	{
		public DropboxDeleteFilePage(DropboxCommandDeleteFile d) : base(d)
		{
			this.InitializeComponent();
			this.RemotePathBox.Initialize();
			this.RemotePathBox.SelectProviderVariable(Morph.Global.GetImageSource("vars-tv.png"), ControlTexts.VariableProvider_Files, new Func<string, string>(this.Fallback_Files));
			this.NotFoundOptionBox.ShowFileNotFoundOptions<Morph.CSContracts.FileNotFoundOption>();
		}
		public DropboxCommandDeleteFile GetCommand()
		{
			return (DropboxCommandDeleteFile)this.EditableCommand();
		}
		public override void LoadValues()
		{
			// Loads a clone into the box rather than the command's own instance.
			this.RemoteFilePath = this.GetCommand().RemoteFilePath.Clone();
			this.FNF = this.GetCommand().FileNotFoundOption;
			this.BindDataSources();
		}
		public override void CollectChanges(ChangeTracker op)
		{
			// Only a changed value is registered, with the command's old value first and the
			// edited value second.
			if (!this.RemoteFilePath.Equals(this.GetCommand().RemoteFilePath))
			{
				op.Register(this.GetCommand(), ControlTexts.Property_RemoteFilePath, this.GetCommand().RemoteFilePath, this.RemoteFilePath);
			}
			if (this.FNF != this.GetCommand().FileNotFoundOption)
			{
				op.Register(this.GetCommand(), ControlTexts.Property_FileNotFoundOption, this.GetCommand().FileNotFoundOption, this.FNF);
			}
		}
		public override void ApplyValues()
		{
			this.GetCommand().RemoteFilePath = this.RemoteFilePath;
			this.GetCommand().FileNotFoundOption = this.FNF;
		}
		public override bool IsValid()
		{
			// Validity depends only on the path box.
			return this.RemotePathBox.TryValidating(ControlTexts.InputValidation_FileName, null);
		}
		public override void BindDataSources()
		{
			this.RemotePathBox.ApplyCaptions(this.Texts());
		}
		#region helper
		private string Fallback_Files(string s)
		{
			return Fallback_FilesDock(s, true, true);
		}
		private TypifiedText RemoteFilePath
		{
			get
			{
				return this.RemotePathBox.TypifiedText;
			}
			set
			{
				this.RemotePathBox.SetTypifiedText(value, this.DataProvider());
			}
		}
		private Morph.CSContracts.FileNotFoundOption FNF
		{
			get
			{
				// The selected index is cast straight to the enum, so index 0 maps to the option
				// whose value is 0.
				return (Morph.CSContracts.FileNotFoundOption)this.NotFoundOptionBox.SelectedIndex;
			}
			set
			{
				this.NotFoundOptionBox.SelectedIndex = (int)value;
			}
		}
		#endregion
	}
}
