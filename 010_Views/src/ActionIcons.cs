/*
 * Maps data connectors, location sources and drop actions to location types, icons and display
 * names for the file manager views. GetLocationType and the two GetLocationTypeFor methods turn a
 * connector or source into a LocationType, and GetLocationIcon then turns that into an image.
 * GetOperationIcon and GetOperationName do the same for a DropAction. Every image and text comes
 * from ResourceStrings and ResourceLoader, and the only state kept is two icons loaded once into
 * static fields.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using System.Windows.Media;
/// <summary>
/// Both icons are loaded when the class is first used, and every call returns the same ImageSource
/// instances. IsSupportedByFileManager only forwards to DataConnectorHelpers.
/// </summary>
internal static class ActionIcons{private static ImageSource defaultIcon=ResourceLoader.GetImage(ResourceStrings.ResolveString(548657087));private static ImageSource alternateIcon=ResourceLoader.GetImage(ResourceStrings.ResolveString(548614978));public static bool IsSupportedByFileManager(DataConnectorBase b)
{
return DataConnectorHelpers.IsSupportedByFileManager(b);}
/// <summary>
/// Compares the exact runtime type, so a class derived from one of the eight listed connectors does
/// not count as cloud.
/// </summary>
public static bool IsCloudConnector(ConnectorDefinition b)
{
return b.DataConnectorType==typeof(GoogleDriveDataConnector)||b.DataConnectorType==typeof(AmazonS3DataConnector)||b.DataConnectorType==typeof(AmazonS3CompatibleDataConnector)||b.DataConnectorType==typeof(OneDriveDataConnector)||b.DataConnectorType==typeof(DropboxDataConnector)||b.DataConnectorType==typeof(SharePointDataConnector)||b.DataConnectorType==typeof(AzureBlobStorageDataConnector)||b.DataConnectorType==typeof(SshDataConnector);}
/// <summary>
/// Uses is checks in order and the first match wins, so derived connector types also match. A null
/// connector fails every check and yields null, as does any connector that is not listed.
/// </summary>
public static LocationType? GetLocationType(DataConnectorBase b)
{
if(b is GoogleDriveDataConnector){return LocationType.GoogleDrive;}else if(b is AmazonS3CompatibleDataConnector){return LocationType.AmazonS3Storage;}else if(b is OneDriveDataConnector){return LocationType.OneDrive;}else if(b is DropboxDataConnector){return LocationType.Dropbox;}else if(b is SharePointDataConnector){return LocationType.SharePoint;}else if(b is SshDataConnector){return LocationType.SshSftp;}else if(b is AzureBlobStorageDataConnector){return LocationType.AzureBlobStorage;}else{return null;}}
/// <summary>
/// Logical and every value without its own case share the last icon, so a newly added LocationType
/// shows that icon until it gets a case.
/// </summary>
public static ImageSource GetLocationIcon(LocationType b)
{
switch(b){case LocationType.GoogleDrive:return ResourceLoader.GetImage(ResourceStrings.ResolveString(548512923));case LocationType.OneDrive:return ResourceLoader.GetImage(ResourceStrings.ResolveString(548512947));case LocationType.Dropbox:return ResourceLoader.GetImage(ResourceStrings.ResolveString(548512846));case LocationType.SharePoint:return ResourceLoader.GetImage(ResourceStrings.ResolveString(548512874));case LocationType.SshSftp:return ResourceLoader.GetImage(ResourceStrings.ResolveString(548512771));case LocationType.AmazonS3Storage:return ResourceLoader.GetImage(ResourceStrings.ResolveString(548512803));case LocationType.ActualDevice:return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518848));case LocationType.AzureBlobStorage:return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518808));case LocationType.Logical:default:return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518838));}}
/// <summary>
/// Delete, rename and zip each use one icon for both their file and folder forms. Any action that
/// is not listed returns null, so the caller gets no image.
/// </summary>
public static ImageSource GetOperationIcon(DropAction b)
{
switch (b) {
case DropAction.DownloadFiles:
	return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518740));
case DropAction.UploadFiles:
	return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518767));
case DropAction.DeleteFiles:
case DropAction.DeleteFolder:
	return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518668));
case DropAction.RenameFile:
case DropAction.RenameFolder:
	return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518697));
case DropAction.CreateFolder:
	return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518598));
case DropAction.ZipFiles:
case DropAction.ZipFolder:
	return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518557));
case DropAction.Unzip:
	return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518589));
case DropAction.CopyFolder:
	return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518491));
case DropAction.CopyListOfFiles:
	return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518516));
case DropAction.DownloadFolder:
	return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518408));
case DropAction.UploadFolder:
	return ResourceLoader.GetImage(ResourceStrings.ResolveString(548518365));
default:
	return null;}}
/// <summary>
/// Unlike the icons, each action has its own text. The two copy actions take their names from
/// Morph.Global instead of resource ids, and unlisted actions return null.
/// </summary>
public static string GetOperationName(DropAction b)
{
switch (b) {
				case DropAction.DownloadFiles:
					return ResourceStrings.ResolveString(548518388);
				case DropAction.UploadFiles:
					return ResourceStrings.ResolveString(548518300);
				case DropAction.DeleteFiles:
					return ResourceStrings.ResolveString(548518278);
				case DropAction.DeleteFolder:
					return ResourceStrings.ResolveString(548518321);
				case DropAction.CreateFolder:
					return ResourceStrings.ResolveString(548518235);
				case DropAction.RenameFile:
					return ResourceStrings.ResolveString(548518213);
				case DropAction.RenameFolder:
					return ResourceStrings.ResolveString(548518257);
				case DropAction.ZipFiles:
					return ResourceStrings.ResolveString(548518171);
				case DropAction.ZipFolder:
					return ResourceStrings.ResolveString(548518151);
				case DropAction.Unzip:
					return ResourceStrings.ResolveString(548518194);
				case DropAction.UploadFolder:
					return ResourceStrings.ResolveString(548518178);
				case DropAction.DownloadFolder:
					return ResourceStrings.ResolveString(548518094);
				case DropAction.CopyFolder:
					return Morph.Global.FileManager.ResolveDropCopyFolderAction;
				case DropAction.CopyListOfFiles:
					return Morph.Global.Morph.ResolveDropHtmlSelectionAction;
				default:
					return null;}}
/// <summary>
/// Only LocalFolders maps to ActualDevice without looking at the connector. Every other source
/// depends on d and yields null when d is null or not mapped.
/// </summary>
public static LocationType? GetLocationTypeForSource(LocationSource b,DataConnectorBase d)
{
if(b!=LocationSource.LocalFolders){return GetLocationType(d);}else{return LocationType.ActualDevice;}}
/// <summary>
/// Same rule as GetLocationTypeForSource, keyed on LocationSourceKind instead of LocationSource.
/// </summary>
public static LocationType? GetLocationTypeForKind(LocationSourceKind b,DataConnectorBase d)
{
if(b!=LocationSourceKind.LocalFolders){return GetLocationType(d);}else{return LocationType.ActualDevice;}}
/// <summary>
/// Logical locations join the partition name and path with no separator, e.g. name "Data" and path
/// "/in" give "Data/in". Every other type returns an empty string.
/// </summary>
public static string GetLocationPath(ILocation b)
{
if(b.LocationType==LocationType.Logical){return b.Partition.Name+b.Path;}return string.Empty;}
/// <summary>
/// The string argument is ignored, and the result is always the cached default icon.
/// </summary>
public static ImageSource GetDefaultIcon(string b)
{
return GetDefaultIconImage();}
public static ImageSource GetDefaultIconImage()
{
return defaultIcon;}
public static ImageSource GetAlternateIcon()
{
return alternateIcon;}
}
