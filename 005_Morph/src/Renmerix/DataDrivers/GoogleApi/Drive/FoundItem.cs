using System;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using File = Google.Apis.Drive.v3.Data.File;
using Morph.DataDrivers.GoogleApi.Drive;
namespace Renmerix.DataDrivers.GoogleApi.Drive
{
	/// <summary>
	/// Represents result of directory search - folder or its parent folder and Item either speciefied if found
	/// </summary>
	public class FoundItem
	{
		/// <summary>
		/// Initializes a new instance of FoundItem class
		/// </summary>
		/// <param name="parentFolders">Parent folders collection</param>
		/// <param name="item">Found file object</param>
		public FoundItem(PathItem parentFolders, File item)
		{
			// Every non-root result must carry a parent chain; only FromRootFolder may leave it
			// null.
			if (parentFolders == null)
				throw new ArgumentNullException("parentFolders");
			ParentFolders = parentFolders;
			// Item may be null, meaning the path was not found while its parent chain still
			// resolved; IsItemFound reports this.
			Item = item;
		}

		/// <summary>
		/// Used by FromRootFolder
		/// </summary>
		private FoundItem()
		{
		}
		/// <summary>
		/// Gets parent folder
		/// </summary>
		public File ParentFolder { get => ParentFolders?.Item; }
		/// <summary>
		/// Gets parent folders
		/// </summary>
		public PathItem ParentFolders { get; private set; }
		/// <summary>
		/// Gets the Google Drive file object of this found item
		/// </summary>
		public File Item { get; private set; }
		/// <summary>
		/// Gets sign whether the item was found
		/// </summary>
		public bool IsItemFound { get => Item != null; }

		/// <summary>
		/// Gets sign whether object refers to a non-folder item
		/// </summary>
		public bool IsFileOrFileShortcut
		{
			get => GoogleDriveExtensions.IsNonFolder(Item);
		}

		/// <summary>
		/// Gets sign whether object refers to a folder or a folder shortcut
		/// </summary>
		public bool IsFolderOrFolderShortcut
		{
			get => GoogleDriveExtensions.IsFolderOrFolderShortcut(Item);
		}

		/// <summary>
		/// Gets PathItem built from this found item and its parent folders.
		/// </summary>
		public PathItem AsPathItem { get => new PathItem(Item, ParentFolders); }

		/// <summary>
		/// Resolver which root folder is convered to FoundItem
		/// </summary>
		/// <param name="resolver">Resolver</param>
		/// <returns></returns>
		public static FoundItem FromRootFolder(GoogleDrivePathResolver resolver)
		{
			// The private constructor skips the null check on parent folders, so a root result is
			// the only kind whose ParentFolders and ParentFolder are null; callers walking upward
			// must stop there.
			var result = new FoundItem();
			result.ParentFolders = null;
			result.Item = resolver.RootFolder;
			return result;
		}
	}
}
