using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Http;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.RestApi.Model;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;
using Newtonsoft.Json.Linq;
using Morph.DataDrivers.OneDrive.Dto;

namespace Morph.DataDrivers.OneDrive
{
	/// <summary>
	/// The driver of OneDrive API v1.0
	/// </summary>
	public sealed class OneDriveDriver : IDisposable
	{
		private readonly OneDriveDataConnector connector;
		private HttpClient client;
		private AzureInteractiveAuthenticator authenticator;
		private readonly QueryExecutor pager;
		private readonly IntegratorRequestService service;
		private IFileSessionPool fileSessionPool;

		/// <summary>
		/// Default ctor.
		/// </summary>
		public OneDriveDriver(OneDriveDataConnector connector, IFileSessionPool fileSessionPool)
		{
			// Connector is required because the authenticator and every transfer client are built
			// from it. The session pool is stored as given and may be null.
			this.connector = connector ?? throw new ArgumentNullException(nameof(connector));
			this.fileSessionPool = fileSessionPool;
			client = new HttpClient();
			authenticator = OneDriveAuthenticator.BuildFrom(connector);
			// All requests in this driver share one HttpClient and one authenticator. Both are
			// owned here and released in Dispose, so the driver must not be used after disposal.
			service = IntegratorRequestService.ForClient(client)
				.ConfigureAuth(a =>
				{
					a.UseAzureAuthenticator(authenticator);
				})
				.NoThrottling()
				.UsingRfc2616RetryStrategy(3)
				.WithErrorService(new OneDriveErrorService());

			// The pager requests the Next link when one has been stored and otherwise falls back
			// to the RawQuery argument. After each response, a non-null "@odata.nextLink" marks
			// another page and is saved as Next, so paging stops at the first response without
			// that link.
			pager = QueryExecutor.Create(service)
				.ResourceSelector(
					q =>
						q.QueryArgs.Contains(QueryArg.Next)
							? q.QueryArgs[QueryArg.Next]
							: q.QueryArgs[QueryArg.RawQuery])
				.HasNextPageSelector(
					(q, r) => r.Value<string>("@odata.nextLink") != null,
					(q, r) => { q.QueryArgs[QueryArg.Next] = r.Value<string>("@odata.nextLink"); });
		}

		/// <summary>
		/// Service host.
		/// </summary>
		public string ServiceBaseUri => "https://graph.microsoft.com";

		/// <summary>
		/// API version.
		/// </summary>
		public string ServiceVersion => "v1.0";

		/// <summary>
		/// Top level resource path.
		/// </summary>
		public string TopLevelResource => "/me/drive";

		/// <summary>
		/// Download single file. 
		/// </summary>
		/// <param name="command">Configuration of download operation.</param>
		/// <param name="project">Current project instance.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="input">Input dataset.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <returns>Output dataset.</returns>
		public async Task<Field[]> DownloadFileAsync(
			OneDriveCommandDownloadFile command,
			Project project,
			ParameterCollection parameters,
			MetaDataset input,
			CancellationToken cancellationToken)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (project == null)
				throw new ArgumentNullException(nameof(project));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			// A fresh transfer client is built per call. Only the connector and session pool are
			// shared between calls.
			var cloudClient = new											OneDriveFileTransferClient(connector, fileSessionPool);
			var remoteFile = command.RemoteFilePath.GetTextValue(parameters, input);
			var localFolder = command.LocalFolderPath.GetAbsolutePathValue(
				project,
				parameters,
				input);
			await cloudClient.DownloadFileAsync(
				FileTransferCommandContextBase.DefaultContext,
				remoteFile,
				localFolder,
				command.FileExistsOption,
				cancellationToken);
			// The input fields are passed through unchanged. A null input or dataset yields an
			// empty field array, never null.
			return input?.Dataset?.Fields ?? Array.Empty<Field>();
		}

		/// <summary>
		/// Upload file to the remote folder.
		/// </summary>
		/// <param name="command">Configuration of upload operation.</param>
		/// <param name="project">Current project instance.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="input">Input dataset.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <returns>Output dataset.</returns>
		public async Task<Field[]> UploadFileAsync(
			OneDriveCommandUploadFile command,
			Project project,
			ParameterCollection parameters,
			MetaDataset input,
			CancellationToken cancellationToken)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			var cloudClient = new											OneDriveFileTransferClient(connector, fileSessionPool);
			var remoteFolder = command.RemoteFolderPath.GetTextValue(parameters, input);

			var localFile = command.LocalFilePath.GetAbsolutePathValue(
				project,
				parameters,
				input);

			await cloudClient.UploadFileAsync(
				FileTransferCommandContextBase.DefaultContext,
				localFile,
				remoteFolder,
				command.FileExistsOption,
				false,
				cancellationToken);

			return input?.Dataset?.Fields ?? Array.Empty<Field>();
		}

		/// <summary>
		/// Gets list of files
		/// </summary>
		/// <param name="command">Configuration of get list of folders operation.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <param name="input">Input dataset.</param>
		/// <returns></returns>
		public async Task<Field[]> ListFilesAsync(
			OneDriveCommandListFiles command,
			ParameterCollection parameters,
			MetaDataset input,
			CancellationToken cancellationToken)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			var cloudClient = new OneDriveFileTransferClient(connector, fileSessionPool);
			var remoteFolder = command.RemoteFolderPath.GetTextValue(parameters, input);
			var list = await cloudClient.ListFilesAsync(
				FileTransferCommandContextBase.DefaultContext,
				remoteFolder,
				cancellationToken);

			var answer = CloudFilesHelper.ConvertCloudFilesListToFiledSet(
				list,
				command.Columns,
				cancellationToken);

			return answer;
		}

		/// <summary>
		/// Deletes a single remote file.
		/// </summary>
		/// <param name="command">Delete settings.</param>
		/// <param name="project">The project.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="input">Input dataset.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <returns>Output dataset.</returns>
		public async Task<Field[]> DeleteFileAsync(
			OneDriveCommandDeleteFile command,
			Project project,
			ParameterCollection parameters,
			MetaDataset input,
			CancellationToken cancellationToken)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			var cloudClient = new OneDriveFileTransferClient(connector, fileSessionPool);
			var remoteFile = command.RemoteFilePath.GetTextValue(parameters, input);
			await cloudClient.DeleteFileAsync(
				FileTransferCommandContextBase.DefaultContext,
				remoteFile,
				command.FileNotFoundOption,
				cancellationToken);
			return input?.Dataset?.Fields ?? Array.Empty<Field>();
		}

		/// <summary>
		/// Gets list of folders in folder
		/// </summary>
		/// <param name="command">Configuration of get list of folders operation.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <param name="metaDataset">Input dataset</param>
		/// <returns></returns>
		public async Task<Field[]> ListFoldersAsync(
			OneDriveCommandListFolders command,
			ParameterCollection parameters,
			CancellationToken cancellationToken,
			MetaDataset metaDataset = null)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			var cloudClient = new OneDriveFileTransferClient(connector, fileSessionPool);
			var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, metaDataset);
			var list = await cloudClient.ListFoldersAsync(
				FileTransferCommandContextBase.DefaultContext,
				remoteFolderPath,
				cancellationToken);

			var answer = CloudFilesHelper.ConvertCloudFoldersListToFiledSet(
				list,
				command.Columns,
				cancellationToken);

			return answer;
		}

		/// <summary>
		/// Creates a remote folder.
		/// </summary>
		/// <param name="command">Delete remote folder settings.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <param name="metaDataset">Input dataset</param>
		/// <returns></returns>
		public async Task<Field[]> CreateFolderAsync(
			OneDriveCommandCreateFolder command,
			ParameterCollection parameters,
			CancellationToken cancellationToken,
			MetaDataset metaDataset = null)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			var cloudClient = new OneDriveFileTransferClient(connector, fileSessionPool);
			var parentFolderPath =
				command.ParentFolderPath.GetTextValue(parameters, metaDataset);
			var folderName = command.FolderName.GetTextValue(parameters, metaDataset);
			// The new folder path is joined from parent and name with forward slashes.
			var resultFolderPath = NixBasedPathUtil.Combine(parentFolderPath, folderName);

			await cloudClient.CreateFolderAsync(
				FileTransferCommandContextBase.DefaultContext,
				resultFolderPath,
				command.FolderExistsOption,
				cancellationToken);
			return metaDataset?.Dataset?.Fields ?? Array.Empty<Field>();
	        }

        /// <summary>
		/// Deletes a remote folder and all its content.
		/// </summary>
		/// <param name="command">Delete remote folder settings.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <param name="metaDataset">Input dataset</param>
		/// <returns></returns>
		public async Task<Field[]> DeleteFolderAsync(
			OneDriveCommandDeleteFolder command,
			ParameterCollection parameters,
			CancellationToken cancellationToken,
			MetaDataset metaDataset = null)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			var cloudClient = new OneDriveFileTransferClient(connector, fileSessionPool);
			var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, metaDataset);
			await cloudClient.DeleteFolderAsync(
				FileTransferCommandContextBase.DefaultContext,
				remoteFolderPath,
				command.FolderNotFoundOption,
				cancellationToken);
			return metaDataset?.Dataset?.Fields ?? Array.Empty<Field>();
		}

	    /// <summary>
		/// Rename remote folder.
		/// </summary>
		/// <param name="command">Rename remote folder settings.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <param name="metaDataset">Input dataset</param>
		/// <returns></returns>
		public async Task<Field[]> RenameFolderAsync(
			OneDriveCommandRenameFolder command,
			ParameterCollection parameters,
			CancellationToken cancellationToken,
			MetaDataset metaDataset = null)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			var cloudClient = new OneDriveFileTransferClient(connector, fileSessionPool);
			var folderToRenameFullPath = command.FolderPath.GetTextValue(parameters, metaDataset);
			var newName = command.NewName.GetTextValue(parameters, metaDataset);
			// A rename keeps the folder in the same parent. Only the last segment changes, so
			// resultPath differs from the old path by name alone.
			var parentFolder = NixBasedPathUtil.GetParentFolderPath(folderToRenameFullPath);
			var resultPath = NixBasedPathUtil.Combine(parentFolder, newName);
			await cloudClient.RenameFolderAsync(
				FileTransferCommandContextBase.DefaultContext,
				folderToRenameFullPath,
				resultPath,
				command.FolderNotFoundOption,
				command.FolderExistsOption,
				cancellationToken);
			return metaDataset?.Dataset?.Fields ?? Array.Empty<Field>();
		}

	    /// <summary>
		/// Copy remote folder.
		/// </summary>
		/// <param name="command">Copy remote folder settings.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <param name="metaDataset">Input dataset</param>
		/// <returns></returns>
		public async Task<Field[]> CopyFolderAsync(
			OneDriveCommandCopyFolder command,
			ParameterCollection parameters,
			CancellationToken cancellationToken,
			MetaDataset metaDataset = null)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			var cloudClient = new OneDriveFileTransferClient(connector, fileSessionPool);
			var folderToCopyFullPath = command.FolderPath.GetTextValue(parameters, metaDataset);
			var destinationFolderFullPath = command.DestinationPath.GetTextValue(
				parameters,
				metaDataset);

			await cloudClient.CopyFolderAsync(
				FileTransferCommandContextBase.DefaultContext,
				folderToCopyFullPath,
				destinationFolderFullPath,
				command.CopyFolderExistsOption,
				cancellationToken);
			return metaDataset?.Dataset?.Fields ?? Array.Empty<Field>();
		}

	    /// <summary>
		/// Download all files from remote folder.
		/// </summary>
		/// <param name="command">Download settings.</param>
		/// <param name="project">The project.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="input">Input dataset.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <returns>Output dataset.</returns>
		public async Task<Field[]> DownloadFolderAsync(
			OneDriveCommandDownloadFolder command,
			Project project,
			ParameterCollection parameters,
			MetaDataset input,
			CancellationToken cancellationToken)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			var cloudClient = new											OneDriveFileTransferClient(connector, fileSessionPool);
			var localFolder = command.LocalFolderPath.GetAbsolutePathValue(
				project,
				parameters,
				input);
			var remoteFolder = command.RemoteFolderPath.GetTextValue(parameters, input);
			await cloudClient.DownloadFolderAsync(
				FileTransferCommandContextBase.DefaultContext,
				localFolder,
				remoteFolder,
				command.DownloadFolderExistsOption,
				cancellationToken);
			return input?.Dataset?.Fields ?? Array.Empty<Field>();
		}

		/// <summary>
		/// Upload all files from local folder to remote folder.
		/// </summary>
		/// <param name="command">Upload settings.</param>
		/// <param name="project">Current project instance.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="input">Input dataset.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <returns>Output dataset.</returns>
		public async Task<Field[]> UploadFolderAsync(
			OneDriveCommandUploadFolder command,
			Project project,
			ParameterCollection parameters,
			MetaDataset input,
			CancellationToken cancellationToken)
		{
			// Unlike the other commands, this method has no null checks, so a null command fails
			// on the first property access.
			var cloudClient = new											OneDriveFileTransferClient(connector, fileSessionPool);
			var localFolder = command.LocalFolderPath.GetAbsolutePathValue(
				project,
				parameters,
				input);
			var remoteFolder = command.RemoteFolderPath.GetTextValue(parameters, input);
			await cloudClient.UploadFolderAsync(
				FileTransferCommandContextBase.DefaultContext,
				localFolder,
				remoteFolder,
				command.UploadFolderExistsOption,
				cancellationToken);

			return input?.Dataset?.Fields ?? Array.Empty<Field>();
		}

		/// <summary>
		/// Upload all files from list to remote folder.
		/// </summary>
		/// <param name="command">Upload settings.</param>
		/// <param name="project">Current project instance.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="input">Input dataset.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <returns>Output dataset.</returns>
		public async Task<Field[]> UploadFilesAsync(
			OneDriveCommandUploadFiles command,
			Project project,
			ParameterCollection parameters,
			MetaDataset input,
			CancellationToken cancellationToken)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (project == null)
				throw new ArgumentNullException(nameof(project));
			// Input is required here because the file list is read from a column of its dataset.
			if (input == null)
				throw new ArgumentNullException(nameof(input));

			var cloudClient = new OneDriveFileTransferClient(connector, fileSessionPool);
			// Local paths from the column are deduplicated and made absolute against the project
			// before upload.
			var files = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(
				input.Dataset,
				command.FileListColumnName,
				project);
			var remoteFolder = command.RemoteFolderPath.GetTextValue(parameters, input);

			await cloudClient.UploadListOfFilesAsync(
				FileTransferCommandContextBase.DefaultContext,
				files,
				remoteFolder,
				false,
				cancellationToken);

			return input.Dataset?.Fields ?? Array.Empty<Field>();
		}

		/// <summary>
		/// Download all files from list to remote folder.
		/// </summary>
		/// <param name="command">Download settings.</param>
		/// <param name="project">The project.</param>
		/// <param name="parameters">Project parameters.</param>
		/// <param name="input">Input dataset.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <returns>Output dataset.</returns>
		public async Task<Field[]> DownloadFilesAsync(
			OneDriveCommandDownloadFiles command,
			Project project,
			ParameterCollection parameters,
			MetaDataset input,
			CancellationToken cancellationToken)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (project == null)
				throw new ArgumentNullException(nameof(project));
			if (input == null)
				throw new ArgumentNullException(nameof(input));

			var cloudClient = new OneDriveFileTransferClient(connector, fileSessionPool);
			var localFolder = command.LocalFolderPath.GetAbsolutePathValue(
				project,
				parameters,
				input);
			// Remote paths are deduplicated but not resolved against the project, since they name
			// OneDrive items.
			var files = FileListUtil.GetUniqueFilePathsFromDataset(
				input.Dataset,
				command.FileListColumnName);

			await cloudClient.DownloadListOfFilesAsync(
				FileTransferCommandContextBase.DefaultContext,
				files,
				localFolder,
				cancellationToken);

			return input.Dataset?.Fields ?? Array.Empty<Field>();
		}

		/// <summary>
		/// Delete all files from remote list.
		/// </summary>
		/// <param name="command">Delete settings.</param>
		/// <param name="project">The project.</param>
		/// <param name="input">Input dataset.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <returns>Output dataset.</returns>
		public async Task<Field[]> DeleteFilesAsync(
			OneDriveCommandDeleteFiles command,
			Project project,
			MetaDataset input,
			CancellationToken cancellationToken)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (project == null)
				throw new ArgumentNullException(nameof(project));
			if (input == null)
				throw new ArgumentNullException(nameof(input));

			var cloudClient = new OneDriveFileTransferClient(connector, fileSessionPool);
			var files = FileListUtil.GetUniqueFilePathsFromDataset(
				input.Dataset,
				command.FileListColumnName);
			await cloudClient.DeleteListOfFiles(
				FileTransferCommandContextBase.DefaultContext,
				files,
				command.FileNotFoundOption,
				cancellationToken);
			return input.Dataset?.Fields ?? Array.Empty<Field>();
		}

		/// <summary>
		/// Download single file to the stream.
		/// </summary>
		/// <param name="remoteFile">Path to file in OneDrive.</param>
		/// <param name="destinationStream">Stream where file should be downloaded.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		public async Task<Tuple<string, long?>> DownloadFileToStream(
			string remoteFile,
			Stream destinationStream,
			CancellationToken cancellationToken)
		{
			var url = BuildUri(remoteFile, "content");
			// The file name is the last non-blank segment, so a trailing slash such as "a/b/"
			// still gives "b". An empty or all-slash path gives null, which is returned as an
			// empty string.
			var fileName = remoteFile.Split('/').LastOrDefault(i => !string.IsNullOrWhiteSpace(i));

			using (var responseStream = await service.GetRequest(url.ToString())
					   .ExecuteGetStream(cancellationToken))
			{
				// Returns the number of bytes copied. The response stream is disposed after the
				// copy, but the destination stream stays open and belongs to the caller.
				var length = await responseStream.CopyToStreamAsync(destinationStream, cancellationToken);
				return Tuple.Create(fileName ?? string.Empty, (long?)length);
			}
		}

		/// <summary>
		/// Check whether file exists in OneDrive.
		/// </summary>
		/// <param name="remoteFile">Path to file.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <returns><code>true</code> if file exists, <code>false</code> if file does not exists.</returns>
		public async Task<bool> CheckFileExists(string remoteFile, CancellationToken cancellationToken)
		{
			var url = BuildUri(remoteFile);

			// Only a 404 means "absent". Any other API error or network failure propagates to the
			// caller.
			try
			{
				var response = await service.GetRequest(url.ToString()).ExecuteGetJToken(cancellationToken);
				// An item exists when the response carries a "name". Folders also have a name, so
				// this returns true for a folder path as well.
				return response?.SelectToken("name") != null;
			}
			catch (ApiException e) when(e.Code == 404)
			{
				return false;
			}
		}

		/// <summary>
		/// Check whether directoy exists in OneDrive.
		/// </summary>
		/// <param name="remoteFolder">Path to folder.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <returns><code>true</code> if folder exists, <code>false</code> if folder does not exists.</returns>
		public async Task<bool> CheckFolderExists(string remoteFolder, CancellationToken cancellationToken)
		{
			var url = BuildUri(remoteFolder);

			try
			{
				var response = await service.GetRequest(url.ToString())
					.ExecuteGetJToken(cancellationToken);
				// Only items with a "folder" facet count, so a file at the path returns false.
				return response?.SelectToken("folder") != null;
			}
			catch (ApiException e) when(e.Code == 404)
			{
				return false;
			}
		}

		/// <summary>
		/// Create new empty folder.
		/// </summary>
		/// <param name="newFolderPath">Full path to folder.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		public async Task CreateFolder(string newFolderPath, CancellationToken cancellationToken)
		{
			// The folder is created by posting to the parent's children collection with the last
			// path segment as its name. An empty "folder" object marks the item as a folder.
			var newFoldername = NixBasedPathUtil.GetFileNameWithExtension(newFolderPath);
			var parentFolderPath = NixBasedPathUtil.GetParentFolderPath(newFolderPath);

			// The children flag selects the branch of BuildUri that appends "/children".
			var url = BuildUri(parentFolderPath, null, true);

			var data = new JObject(new JProperty("name", newFoldername), new JProperty("folder", new JObject()));
			IntegratorCommandObject body = new JsonCommand(data);

			await service.PostRequest(url.ToString()).WithBody(body).ExecuteGetHeaders(cancellationToken);
		}

		/// <summary>
		/// Deletes a remote file.
		/// </summary>
		/// <param name="remoteFile">File to delete.</param>
		/// <param name="cancellationToken">A cancellation token.</param>
		public async Task DeleteFile(string remoteFile, CancellationToken cancellationToken)
		{
			var fileUrl = BuildUri(remoteFile);
			await service.DeleteRequest(fileUrl.ToString()).NoBody()
				.ExecuteGetHeaders(cancellationToken);
		}

		/// <summary>
		/// Copies a file to specified destination folder
		/// </summary>
		/// <param name="sourceFilePath">A source file path</param>
		/// <param name="destinationFolderPath">A destination folder path</param>
		/// <param name="cancellationToken">A cancellation token.</param>
		public async Task CopyFile(
			string sourceFilePath,
			string destinationFolderPath,
			CancellationToken cancellationToken)
		{
			// The destination folder id is resolved before the source file id. Both are read from
			// the "id" field of the responses.
			var folderUrl = BuildUri(destinationFolderPath);

			var folderResponse =
				await service.CustomRequest(folderUrl.ToString(), new HttpMethod("PATCH")).NoBody()
					.ExecuteGetJToken(cancellationToken);

			var folderId = folderResponse.SelectToken("id")?.ToString();

			var fileUrl = BuildUri(sourceFilePath);

			var response =
				await service.CustomRequest(fileUrl.ToString(), new HttpMethod("PATCH")).NoBody()
					.ExecuteGetJToken(cancellationToken);

			var fileId = response.SelectToken("id")?.ToString();

			// The final request calls the copy action of the file, addressed by id, with the
			// folder id as the parentReference of the copy.
			var data = new JObject { ["parentReference"] = new JObject { ["id"] = folderId } };
			var url = $"{ServiceBaseUri}/{ServiceVersion}{TopLevelResource}/items/{fileId}/copy";
			await service.CustomRequest(url, new HttpMethod("POST")).WithBody(data).ExecuteGetHeaders(cancellationToken);
		}

		/// <summary>
		/// Rename a folder.
		/// </summary>
		/// <param name="oldPath">Components of path to folder to rename.</param>
		/// <param name="newPath">Components that will be used to resulting folder path.</param>
		/// <param name="cancellationToken">A cancellation token.</param>
		public async Task RenameFolder(
			string oldPath,
			string newPath,
			CancellationToken cancellationToken)
		{
			// Only the last segment of newPath is sent. Any other parent in newPath is ignored,
			// and the item keeps its current parent.
			var newFolderName = NixBasedPathUtil.GetFileNameWithExtension(newPath);

			var url = BuildUri(oldPath);
			var data = new JObject(new JProperty("name", newFolderName));
			IntegratorCommandObject body = new JsonCommand(data);

			await service.CustomRequest(url.ToString(), new HttpMethod("PATCH")).WithBody(body)
				.ExecuteGetHeaders(cancellationToken);
		}

		/// <summary>
		/// Initializes resumable session for file upload.
		/// </summary>
		/// <param name="remoteFile">Destination nodeId or path.</param>
		/// <param name="overwriteOption">Enable OneDrive to overwrite an existing file.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		/// <returns>Initialized resumable session.</returns>
		internal async Task<OneDriveUploadSession> CreateUploadSession(
			bool overwriteOption,
			string remoteFile,
			CancellationToken cancellationToken)
		{
			var url = BuildUri(remoteFile, "createUploadSession");

			// "replace" overwrites an existing file. "rename" makes the service store the upload
			// under a new name instead of failing.
			var conflictBehaviour = overwriteOption ? "replace" : "rename";
			var itemObject = new JObject { ["item"] = new JObject { ["@microsoft.graph.conflictBehavior"] = conflictBehaviour } };
			IntegratorCommandObject body = new JsonCommand(itemObject);

			var response = await service.PostRequest(url.ToString()).WithBody(body).ExecuteGetJToken(cancellationToken);
			// A missing uploadUrl is treated as failure, because the session cannot send any bytes
			// without it.
			var uploadUrl = response?.SelectToken("uploadUrl")?.Value<string>();

			if (uploadUrl is null) throw new Exception("OneDrive error: Upload URL not found");

			// The session reuses the driver's HttpClient, so it becomes unusable once this driver
			// is disposed.
			return new OneDriveUploadSession(uploadUrl, client);
		}

		/// <summary>
		/// Uploads an entire file in single HTTP request.
		/// </summary>
		/// <param name="stream">Stream with file contents.</param>
		/// <param name="overwriteOption">Enable OneDrive to overwrite an existing file.</param>
		/// <param name="destinationFilePath">Destination path.</param>
		/// <param name="cancellationToken">Operation cancellation token.</param>
		internal async Task PutFileContent(
			Stream stream,
			bool overwriteOption,
			string destinationFilePath,
			CancellationToken cancellationToken)
		{
			var url = BuildUri(destinationFilePath, "content");

			var headers = new List<Tuple<string, IEnumerable<string>>>();
			// "If-None-Match: *" makes the PUT fail when an item already exists at the path. When
			// overwriting, no header is sent and the content replaces the item.
			if (!overwriteOption)
				headers.Add(
					new Tuple<string, IEnumerable<string>>(
						"If-None-Match",
						new[] { "*" }));

			// The stream's seekability is passed on so the body can be rewound only when that is
			// possible.
			IntegratorCommandObject body = new StreamCommandObject(stream, stream.CanSeek);

			await service.PutRequest(url.ToString()).WithBody(body).WithRequestHeaders(headers).ExecuteGetJToken(cancellationToken);
		}

		/// <summary>
		/// Builds a Graph item URI from a slash-separated path, following the path-addressing form
		/// ":/path:" that separates a path from a trailing action segment. For example, path
		/// "a/b.txt" with value "content" yields ServiceVersion, then the resource prefix, then
		/// ":/a/b.txt:/content". An empty or whitespace path leaves the path part out, so the URI
		/// addresses the prefix itself.
		/// </summary>
		private Uri BuildUri(string path, string value = null, bool isMeFolder = false)
		{
			var answer = TopLevelResource + "/root";

			// In this branch the path is inserted as given, without trimming a leading slash, and
			// "/children" is always appended, even when the path is empty.
			if (isMeFolder)
			{
				if (!string.IsNullOrWhiteSpace(path))
				{
					answer += $":/{path}:";
				}

				answer += "/children";
			}
			else if (!string.IsNullOrWhiteSpace(path))
			{
				// The leading slash is trimmed so "/a/b" and "a/b" produce the same URI and no
				// double slash appears after the colon.
				answer += $":/{path.TrimStart('/')}:";
			}

			// Value is appended as raw text after a slash. Callers pass action segments and query
			// strings such as "children?select=...": the part after "?" (a character OneDrive names
			// cannot hold) goes to UriBuilder.Query, since UriBuilder.Path would escape the "?".
			if (!string.IsNullOrWhiteSpace(value))
			{
				answer += $"/{value}";
			}

			// UriBuilder takes scheme and host from ServiceBaseUri; the relative path and the query
			// after "?" are assigned apart.
			var queryStart = answer.IndexOf('?');
			return new UriBuilder(ServiceBaseUri)
			{
				Path = $"/{ServiceVersion}{(queryStart < 0 ? answer : answer.Substring(0, queryStart))}",
				Query = queryStart < 0 ? string.Empty : answer.Substring(queryStart + 1)
			}.Uri;
		}

		/// <summary>
		/// TestConnection connection to OneDrive.
		/// </summary>
		public async Task TestConnectionAsync(CancellationToken token)
		{
			// The drive resource is addressed directly, without BuildUri, so the check does not
			// depend on any item path.
			var url = $"{ServiceBaseUri}/{ServiceVersion}{TopLevelResource}";
			var driveResponse = await service.GetRequest(url).ExecuteGetJToken(token);

			var driveId = driveResponse.SelectToken("id")?.Value<string>();

			// A response without an id counts as a failed connection even when the request itself
			// succeeded.
			if (string.IsNullOrWhiteSpace(driveId))
				throw new Exception("OneDrive error: Root folder not found");
		}

		/// <summary>
		/// Returns list of items inside the folder.
		/// </summary>
		/// <param name="relativeItemPath">Folder path.</param>
		/// <param name="token">The cancellation token.</param>
		/// <returns>List of items in the folder.</returns>
		public async Task<OneDriveItem[]> Explore(string relativeItemPath, CancellationToken token)
		{
			// Only the listed properties are requested. Items are collected from the "value" array
			// across all pages.
			var url = BuildUri(relativeItemPath, "children?select=name,size,file,folder,id,lastModifiedDateTime,createdDateTime,webUrl,createdBy,parentReference");
			var chunks = (await pager.GetTokensAsync(QueryArgs.RawQuery(url.ToString()), RequestBodyFactory.Get, FilterArgs.None, token)).SelectMany(page => page.SelectTokens("value[*]"));

			return chunks.Select(i => i.ToObject<OneDriveItem>()).ToArray();
		}

		/// <summary>
		/// Fields are set to null after disposal so that a repeated Dispose call is a no-op.
		/// </summary>
		public void Dispose()
		{
			client?.Dispose();
			client = null;

			authenticator?.Dispose();
			authenticator = null;
		}
	}
}
