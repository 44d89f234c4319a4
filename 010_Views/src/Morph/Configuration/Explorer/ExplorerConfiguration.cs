/*
 * Holds the Explorer settings and copies them to and from a single child XML element named by
 * ElementName; Read and Save handle the sub-settings in the same order.
 */
using System;
using System.Xml.Linq;

using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;


namespace Morph.Configuration.Explorer
{
	/// <summary>
	/// Defines Morph Explorer configuration values.
	/// </summary>
	class ExplorerConfiguration
	{
		public String ElementName { get; set; } = "ExplorerConfiguration";
		public RecentList RecentItems { get; set; } = new ();

		#region ViewMode

		public ExplorerViewMode ViewMode { get; set; }

		#endregion

		public ViewSettings DatasetViewerConfiguration = new ();
		public LocationAndSize IssueDialogLocationAndSize { get; private set; }

		/// <summary>
		/// Must run before Read or Save, because both call into IssueDialogLocationAndSize, which
		/// stays null until this method sets it.
		/// </summary>
		public void InitializeWindowLocationsAndSizes ( )
		{
			IssueDialogLocationAndSize = new LocationAndSize ( "IssueDialog", 700, 550 );
		}

		public void Read ( XElement data )
		{
			XElement xdata = data.Element ( ElementName );

			// With no matching child element, nothing is read and every setting keeps its current
			// value.
			if ( xdata != null )
			{
				// Boards is passed as the fallback value for ViewMode.
				this.ViewMode = XmlUtil.GetXElementEnumValue ( xdata, "ViewMode", ExplorerViewMode.Boards );
				RecentItems.LoadFrom ( xdata );
				DatasetViewerConfiguration.LoadFromXml ( xdata );
				IssueDialogLocationAndSize.Read ( xdata );
			}
		}

		public void Save ( XElement data )
		{
			XElement xdata = new ( ElementName );

			xdata.Add ( new XElement ( "ViewMode", this.ViewMode ) );
			RecentItems.SaveTo ( xdata );
			DatasetViewerConfiguration.SaveToXml ( xdata );
			IssueDialogLocationAndSize.Save ( xdata );

			// Appends rather than replaces, so saving twice into the same parent leaves two
			// elements.
			data.Add ( xdata );
		}
	}
}
