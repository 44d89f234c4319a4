using System;
using Gfile = Google.Apis.Drive.v3.Data.File;

namespace Morph.DataDrivers.GoogleApi.Drive
{
	/// <summary>
	/// Represents an element (Drive file metadata) from Google Drive 
	/// and its parent <see cref="PathItem"/>. This allows us to progressively
	/// form a unique known path to the element.
	/// </summary>
	public class PathItem
	{
		private readonly Google.Apis.Drive.v3.Data.File _item;
		/// <summary>
		/// Null marks the top of the path, since the constructor accepts a null parent.
		/// </summary>
		private readonly PathItem _parentFolder;
		/// <summary>
		/// Creates an element in the path to describe a potentially nested item, path of items.
		/// </summary>
		/// <param name="item">The Drive file metadata item</param>
		/// <param name="parentFolder">
		/// The parent folder, its name and id, <see cref="PathItem(Gfile, PathItem)"/>
		/// </param>
		public PathItem(Gfile item, PathItem parentFolder)
		{
			// Only the item is required; a path element without file metadata cannot name
			// anything.
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			this._item = item;
			this._parentFolder = parentFolder; 
		}

		/// <summary>
		/// Base file metadata of this item in the path
		/// </summary>
		public Google.Apis.Drive.v3.Data.File Item
		{
			get { return _item; }
		}


		/// <summary>
		/// The parent of <see cref="Item"/>, <see cref="PathItem"/>
		/// </summary>
		public PathItem ParentFolder
		{
			get { return _parentFolder; }
		}
	}
}
