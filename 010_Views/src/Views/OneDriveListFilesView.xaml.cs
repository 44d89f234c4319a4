using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using System;
using System.Linq;
using System.Windows;

namespace Views
{
	internal sealed partial class OneDriveListFilesView : PropertyEditorBase
	{
		public OneDriveListFilesView(OneDriveCommandListFiles actionCommandListFiles)
			: base(actionCommandListFiles)
		{
			this.InitializeComponent();

			folderPathBox.xxs();
            folderPathBox.xxa(Morph.Global.GetImageSource("Images/folder.16.png"), "File Path", s => jdt(s, false, false));
        }

		/// <summary>
		/// Gets the action that this page is based on.
		/// </summary>
		/// <returns></returns>
		public OneDriveCommandListFiles GetCommand()
		{
			return (OneDriveCommandListFiles)jdr();
		}

		/// <summary>
		/// Gets the new property changes from this page, but does not apply them.
		/// </summary>
		public override void GetPropertyChanges(ChangeCollector propertyChanges)
		{
			// Throws if the box yields a null TypifiedText.
			if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
			{
				propertyChanges.jeu(GetCommand(), "RemoteFolderPath Column", GetCommand().RemoteFolderPath, GetRemoteFolderPath());
			}

			// Column order counts, so reordering the same columns is recorded as a change.
			if (!GetCommand().Columns.SequenceEqual(akul()))
			{
				propertyChanges.jeu(GetCommand(), "Column", GetCommand().Columns, akul());
			}
		}

		/// <summary>
		/// Applies the page properties to the the matching action.
		/// </summary>
		public override void Apply()
		{
			GetCommand().RemoteFolderPath = GetRemoteFolderPath();
			GetCommand().Columns = akul();
		}

		public override void __n7084da569289c2616366b182()
		{
			folderPathBox.xxd(jdu());
		}

		private TypifiedText GetRemoteFolderPath()
		{
			return folderPathBox.TypifiedText;
		}

		private void SetRemoteFolderPath(TypifiedText value)
		{
			folderPathBox.xxn(value, jds());
		}
	}
}
