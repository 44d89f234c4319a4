using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.PowerBi.Client;
using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.PowerBi.Model;
using Morph.DataDrivers.PowerBi.Requests;
using Morph.FSContracts;

namespace Morph.DataDrivers.PowerBi
{
	/// <summary>
	/// Runs Power BI write, export and listing actions for the workflow. Each public call checks
	/// its arguments and cancellation first, then gets one access token and uses one client that is
	/// disposed when the call ends.
	/// </summary>
	public sealed class PowerBiCommandDriver : PowerBiDriverBase
	{
		/// <summary>
		/// The maximum time we will wait for an export to finish.
		/// </summary>
		private static TimeSpan Timeout = TimeSpan.FromMinutes( 5 );

		/// <summary>
		/// The maximum time the current export call will wait for its export to finish.
		/// </summary>
		private static readonly AsyncLocal<TimeSpan?> ExportTimeout = new AsyncLocal<TimeSpan?>();

		/// <summary>
		/// Sleeping for a short period of time, so we don't stress the Power BI service with requests.
		/// </summary>
		private static readonly TimeSpan Sleep = TimeSpan.FromSeconds( 2 );

		/// <summary>
		/// Initializes a new instance of the <see cref="PowerBiCommandDriver"/> class.
		/// </summary>
		/// <param name="powerBiDataConnector">The Power BI data connector.</param>
		public PowerBiCommandDriver( PowerBiDataConnector powerBiDataConnector )
			: base( powerBiDataConnector )
		{}

		/// <summary>
		/// Refresh a dataset.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <exception cref="System.NotImplementedException">Thrown when resulting action is not implemented.</exception>
		/// <exception cref="System.ArgumentNullException">Thrown when 'request' is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentException">Thrown when 'request' is invalid.</exception>
		/// <exception cref="System.OperationCanceledException">Thrown when 'request' is cancelled.</exception>
		/// <exception cref="Morph.DataDrivers.PowerBi.Client.PowerBiException">Thrown when Power BI request fails.</exception>
		public async Task RefreshDatasetAsync( RefreshDatasetRequest request, CancellationToken cancellationToken )
		{
			if ( request == null )
			{
				throw new ArgumentNullException( nameof( request ) );
			}
			cancellationToken.ThrowIfCancellationRequested();
			// The scope check comes before the token request, so an action the connector may not
			// perform fails without any call to the service.
			this.EnsureScope( PowerBiDriverOperationScopes.WriteOperations );

			// Prepare inputs.
			string datasetName = PowerBiHelper.PrepareDatasetName( request.DatasetName );

			// Get access token.
			var token = await this.AzureAuthenticator.GetAccessTokenAsync( cancellationToken );

			// Execute.
			using ( PowerBiClient client = new PowerBiClient( token ) )
			{
				// Resolve workspace.
				ResolvedWorkspaceId workspace = await this.ResolveWorkspaceOrFailAsync( client, request.WorkspaceId, cancellationToken );

				// Resolve dataset.
				DatasetMetadataDto dataset = await this._GetDatasetByNameOrFailAsync(
					client,
					workspace,
					datasetName,
					cancellationToken
					);

				try
				{
					// Execute.
					await this.GetResultOrFail(
						client,
						c => c.DatasetClient.RefreshDatasetAsync(
							workspace.WorkspaceGuid,
							dataset.Id,
							new RefreshDatasetRequestDto
							{
								NotifyOption = this.ToNotify( request.NotifyOption )
							},
							cancellationToken: cancellationToken
							),
						cancellationToken
						);
				}
				catch ( PowerBiUnauthorizedException exception )
				{
					throw new PowerBiException(
						$"Access to dataset '{datasetName}' in workspace '{request.WorkspaceId}' was denied. " +
						$"Make sure the connection performing the request has Member or Admin access.",
						exception
						);
				}
			}
		}

		/// <summary>
		/// Refresh a dataflow.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <exception cref="System.NotImplementedException">Thrown when resulting action is not implemented.</exception>
		/// <exception cref="System.ArgumentNullException">Thrown when 'request' is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentException">Thrown when 'request' is invalid.</exception>
		/// <exception cref="System.OperationCanceledException">Thrown when 'request' is cancelled.</exception>
		/// <exception cref="Morph.DataDrivers.PowerBi.Client.PowerBiException">Thrown when Power BI request fails.</exception>
		public async Task RefreshDataflowAsync( RefreshDataflowRequest request, CancellationToken cancellationToken )
		{
			if ( request == null )
			{
				throw new ArgumentNullException( nameof( request ) );
			}
			cancellationToken.ThrowIfCancellationRequested();
			this.EnsureScope( PowerBiDriverOperationScopes.WriteOperations );

			// Prepare inputs.
			string dataflowName = PowerBiHelper.PrepareDataflowName( request.DataflowName );

			// Get access token.
			var token = await this.AzureAuthenticator.GetAccessTokenAsync( cancellationToken );

			// Execute.
			using ( PowerBiClient client = new PowerBiClient( token ) )
			{
				// Resolve workspace.
				ResolvedWorkspaceId workspace = await this.ResolveWorkspaceOrFailAsync( client, request.WorkspaceId, cancellationToken );

				// Resolve dataflow.
				DataflowListItemDto dataflow = await this._GetDataflowByNameOrFailAsync(
					client,
					workspace,
					dataflowName,
					cancellationToken
					);

				try
				{
					// Execute.
					await this.GetResultOrFail(
						client,
						c => c.DataflowClient.RefreshDataflowAsync( 
							workspace.GetWorkspaceRealGuid(),
							dataflow.Id,
							new RefreshDataflowRequestDto
							{
								NotifyOption = this.ToNotify( request.NotifyOption )
							},
							cancellationToken: cancellationToken
							),
						cancellationToken
						);
				}
				catch ( PowerBIDataflowAlreadyRefreshing )
				{
				}
				catch ( PowerBiUnauthorizedException exception )
				{
					throw new PowerBiException(
						$"Access to dataflow '{dataflowName}' in workspace '{request.WorkspaceId}' was denied. " +
						$"Make sure the connection performing the request has Member or Admin access.",
						exception
						);
				}
			}
		}

		/// <summary>
		/// Converts a dataset refresh notify option to the Power BI notify option.
		/// </summary>
		/// <param name="option">The dataset refresh notify option.</param>
		/// <returns>The Power BI notify option.</returns>
		private NotifyOption ToNotify( PowerBiDatasetRefreshNotifyOption option )
		{
			// Every dataset notify option has to map to a service value. Any value without a case
			// throws rather than sending a default.
			switch ( option )
			{
				case PowerBiDatasetRefreshNotifyOption.MailOnCompletion:
					return NotifyOption.MailOnCompletion;

				case PowerBiDatasetRefreshNotifyOption.MailOnFailure:
					return NotifyOption.MailOnFailure;

				case PowerBiDatasetRefreshNotifyOption.NoNotification:
					return NotifyOption.NoNotification;

				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Converts a dataflow refresh notify option to the Power BI notify option.
		/// </summary>
		/// <param name="option">The dataflow refresh notify option.</param>
		/// <returns>The Power BI notify option.</returns>
		private NotifyOption ToNotify( PowerBiDataflowRefreshNotifyOption option )
		{
			// The dataflow option type has no mail-on-completion case here, so only failure mail
			// or no mail can be requested for dataflows.
			switch ( option )
			{
				case PowerBiDataflowRefreshNotifyOption.MailOnFailure:
					return NotifyOption.MailOnFailure;

				case PowerBiDataflowRefreshNotifyOption.NoNotification:
					return NotifyOption.NoNotification;

				default:
					throw new NotImplementedException();
			}
		}

		public async Task ExportReportToFile( ExportReportToFileRequest request, CancellationToken cancellationToken )
		{
			// Validate.
			if ( request == null )
			{
				throw new ArgumentNullException( nameof( request ) );
			}
			cancellationToken.ThrowIfCancellationRequested();
			// An export needs both the read scope and the data-export scope. Either check fails
			// before any network work.
			this.EnsureScope( PowerBiDriverOperationScopes.ReadOperations );
			this.EnsureScope( PowerBiDriverOperationScopes.DataExports );
			// The polling limit comes from the request in minutes. For example, 10 gives 600
			// seconds. The value is held per call, so the polling loop of this export reads the
			// value set here.
			PowerBiCommandDriver.ExportTimeout.Value = TimeSpan.FromMinutes( request.ExportTimeout );

			// Prepare inputs.
			string reportName = PowerBiHelper.PrepareReportName( request.ReportName );
			string outputFile = getValidatedOutputFile( request );

			// The file checks run before the token and the export. A Fail option on an existing
			// file therefore throws without starting a job. This step also creates the destination
			// directory.
			PowerBiCommandDriver.ensureOutputFileOptions( outputFile, request.FileExistsOption );

			// Do not export if file already exists and skip option is selected.
			if ( PowerBiCommandDriver.fileAlreadyExistsAndFailOptionNotSelected( outputFile, request.FileExistsOption ) )
			{
				return;
			}

			// Get access token.
			var token = await this.AzureAuthenticator.GetAccessTokenAsync( cancellationToken );

			// Execute.
			using ( PowerBiClient client = new PowerBiClient( token ) )
			{
				// Resolve workspace.
				ResolvedWorkspaceId workspace = await this.ResolveWorkspaceOrFailAsync( client, request.WorkspaceId, cancellationToken );

				// Resolve report.
				var report = await this.GetReportByNameOrFailAsync(
					client,
					workspace,
					reportName,
					cancellationToken
					);
				string reportID = report.Id;

				// Resolve page for Rendered exports.
				await this._UpdateRenderedPageNameAsync( client, workspace.WorkspaceGuid, reportID, request, cancellationToken );

				try
				{
					// Prepare request.
					var exportRequest = client.ReportClient.BuildExportToFileBody( request );

					// Start export.
					var exportResult = await this.GetResultOrFail(
						client,
						c => c.ReportClient.ExportToFileAsync(
							workspace.WorkspaceGuid,
							reportID,
							exportRequest,
							cancellationToken
							),
						cancellationToken
						);

					// Check result.
					ExportJobDto job = exportResult;
					// The job id is needed for both polling and download, so a missing or blank id
					// stops the export here.
					if ( job == null || string.IsNullOrWhiteSpace( job.Id ) )
					{
						throw new PowerBiException( "Power BI did not return an export job identifier.", null );
					}

					// Returns only when the job has succeeded. Failure, timeout and cancellation
					// all leave by exception, so the download below never sees an unfinished job.
					await this.getCompleteExportJobAsync( client, workspace.WorkspaceGuid, reportID, job.Id, cancellationToken );

					// Download result file and save it to the output file.
					var fileResult = await
						client.ReportClient.GetFileOfExportToFileAsync(
							workspace.WorkspaceGuid,
							reportID,
							job.Id,
							cancellationToken
						);
					// A null result or null data counts as an empty export rather than writing a
					// zero-length file.
					if ( fileResult?.Data == null )
					{
						throw new PowerBiException( "Power BI returned an empty export file.", null );
					}

					// The file-exists option is checked again at write time, because the file can
					// appear while the export runs.
					await PowerBiCommandDriver.saveExportedFileToFile( outputFile, fileResult.Data, request.FileExistsOption, cancellationToken );
				}
				catch ( PowerBiUnauthorizedException exception )
				{
					throw new PowerBiException(
						$"Access to report '{request.ReportName}' in workspace '{request.WorkspaceId}' was denied. Make sure the connection performing the request has Member or Admin access.",
						exception
						);
				}
			}
		}

		/// <summary>
		/// Polls the export status until it completes or fails.
		/// </summary>
		private async Task getCompleteExportJobAsync( PowerBiClient client, FSharpOption<Guid> workspaceID, string reportID, string jobId, CancellationToken cancellationToken )
		{
			// Elapsed time is measured in UTC from the first poll, so clock-zone changes do not
			// shorten or stretch the wait.
			var started = DateTimeOffset.UtcNow;

			while ( true )
			{
				cancellationToken.ThrowIfCancellationRequested();
				var statusResult = await client.ReportClient.GetExportToFileStatusAsync(
					workspaceID,
					reportID,
					jobId,
					cancellationToken
				);

				var job = statusResult?.Data;
				if ( job == null )
				{
					throw new PowerBiException( "Power BI did not return an export job status.", null );
				}

				// Status text is compared without regard to case. Any status other than Succeeded
				// or Failed keeps the loop polling.
				if ( string.Equals( job.Status, "Succeeded", StringComparison.OrdinalIgnoreCase ) )
				{
					return;
				}

				if ( string.Equals( job.Status, "Failed", StringComparison.OrdinalIgnoreCase ) )
				{
					throw new PowerBiException( "Power BI export job failed.", null );
				}

				// The deadline is checked only after the status, so a job that finishes on the
				// last poll still succeeds. The real wait can pass the limit by one sleep plus one
				// request. With 5 minutes and 2-second sleeps that is roughly 150 polls.
				if ( DateTimeOffset.UtcNow - started > ( PowerBiCommandDriver.ExportTimeout.Value ?? PowerBiCommandDriver.Timeout ) )
				{
					throw new PowerBiException( "Power BI export job did not finish within the allotted time.", null );
				}

				// The delay takes the token, so cancellation interrupts the sleep with an
				// OperationCanceledException instead of waiting the full interval.
				await Task.Delay( PowerBiCommandDriver.Sleep, cancellationToken );
			}
		}

		/// <summary>
		/// Resolves the page name of a rendered export from its page title, when only the title is given.
		/// </summary>
		/// <param name="client">The Power BI client.</param>
		/// <param name="workspaceId">The workspace identifier.</param>
		/// <param name="reportId">The report identifier.</param>
		/// <param name="request">The export request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		private async Task _UpdateRenderedPageNameAsync( PowerBiClient client, FSharpOption<Guid> workspaceId, string reportId, ExportReportToFileRequest request, CancellationToken cancellationToken )
		{
			// A page is resolved only when a title is given and no page name is. An explicit page
			// name is always kept as is.
			if ( request?.Rendered != null
			  && !string.IsNullOrWhiteSpace( request.Rendered.PageTitle )
			  && string.IsNullOrWhiteSpace( request.Rendered.PageName ) )
			{
				var options = request.Rendered;
				// This writes into the request's rendered options, which the caller later turns
				// into the export body.
				options.PageName = await this._GetPageNameByNameAsync( client, workspaceId, reportId, request.Rendered.PageTitle, cancellationToken );
			}
		}

		/// <summary>
		/// Resolves the actual page name in a report by its display name.
		/// </summary>
		/// <param name="workspaceId">The workspace identifier.</param>
		/// <param name="reportId">The report identifier.</param>
		/// <param name="pageName">The page name.</param>
		/// <returns>The validated page name.</returns>
		private async Task<string> _GetPageNameByNameAsync( PowerBiClient client, FSharpOption<Guid> workspaceId, string reportId, string pageName, CancellationToken cancellationToken )
		{
			if ( string.IsNullOrWhiteSpace( pageName ) )
			{
				throw new ArgumentException( "Page title is required.", nameof( pageName ) );
			}

			ReportPagesResponseDto pages = await this.GetResultOrFail(
				client,
				c => c.ReportClient.GetReportPagesAsync(
					workspaceId,
					reportId,
					cancellationToken: cancellationToken
					),
				cancellationToken
				);

			// A null page list is treated as empty and so leads to the not-found error. A page
			// matches by display name or internal name, ignoring case.
			var foundPages = ( pages?.Value ?? Array.Empty<ReportPageDto>() )
				.Where( p => string.Equals( p.DisplayName, pageName, StringComparison.OrdinalIgnoreCase )
							|| string.Equals( p.Name, pageName, StringComparison.OrdinalIgnoreCase ) )
				.OrderBy( a => a.Order )
				.ToList();

			if ( foundPages.Count == 0 )
			{
				throw new PowerBiException( $"No page found with title or name '{pageName}'.", null );
			}

			// Two or more matches are refused rather than picking one, because the title would not
			// identify a single page.
			if ( foundPages.Count > 1 )
			{
				throw new PowerBiException( $"More than one page found with title or name '{pageName}'. Please use distinct titles.", null );
			}

			// The internal page name is returned, not the title, since the export body refers to
			// pages by that name.
			return foundPages[ 0 ].Name;
		}

		/// <summary>
		/// Returns the exports destination file, appending a well known extension when one isn't specified so
		/// Power BI can determine the export format.
		/// </summary>
		/// <param name="request">The export request.</param>
		/// <returns>The actual export destination file.</returns>
		private static string getValidatedOutputFile( ExportReportToFileRequest request )
		{
			if ( request == null )
			{
				throw new ArgumentNullException( nameof( request ) );
			}

			if ( string.IsNullOrWhiteSpace( request.FileName ) )
			{
				throw new ArgumentException( "Output file is required.", nameof( request ) );
			}

			// A name with any extension is kept as is, even one that names no export format. Only
			// a name with no extension gets one added. For example, "sales" with a rendered Pptx
			// export becomes "sales.pptx".
			if ( Path.HasExtension( request.FileName ) )
			{
				return request.FileName;
			}

			return request.FileName + getExtensionForExport( request );
		}

		/// <summary>
		/// Determines whether the destination file already exists and the export option is set to skip.
		/// </summary>
		/// <param name="destinationFile">The destination file.</param>
		/// <param name="fileExistsOption">The file exists option.</param>
		/// <returns><c>True</c> when the file already exists and is to be skipped; otherwise <c>false</c>.</returns>
		private static bool fileAlreadyExistsAndFailOptionNotSelected( string destinationFile, FileExistsFailOption fileExistsOption )
		{
			// True only for the Skip option when the file already exists. Overwrite and Fail both
			// return false.
			return fileExistsOption == FileExistsFailOption.Skip && File.Exists( destinationFile );
		}

		/// <summary>
		/// Throws an exception when the given options are incompatible for exporting a report to a file.
		/// </summary>
		/// <param name="destinationFile">The destination file.</param>
		/// <param name="fileExistsOption">The file exists option.</param>
		private static void ensureOutputFileOptions( string destinationFile, FileExistsFailOption fileExistsOption )
		{
			if ( string.IsNullOrWhiteSpace( destinationFile ) )
			{
				throw new ArgumentException( "Destination file is required.", nameof( destinationFile ) );
			}

			// The directory is created before the skip decision, so it may exist even when no file
			// is written.
			ensureDirectoryExists( destinationFile );

			// This gives an early failure for Fail before any export work. The same check repeats
			// at save time.
			if ( fileExistsOption == FileExistsFailOption.Fail && File.Exists( destinationFile ) )
			{
				throw new PowerBiException(
					$"Power BI could not save the report because a file already exists at {destinationFile}. Delete this file or choose a different export option.",
					null
				);
			}
		}

		/// <summary>
		/// Writes the exported file contents to disk asynchronously in a cancellable stream and disposes the
		/// destination stream correctly via <see cref="FileStream.DisposeAsync"/>.
		/// </summary>
		private static async Task saveExportedFileToFile( string destinationFile, Stream sourceStream, FileExistsFailOption fileExistsOption, CancellationToken cancellationToken )
		{
			if ( string.IsNullOrWhiteSpace( destinationFile ) )
			{
				throw new ArgumentException( "Destination file is required.", nameof( destinationFile ) );
			}
			if ( sourceStream == null )
			{
				throw new ArgumentNullException( nameof( sourceStream ) );
			}

			ensureDirectoryExists( destinationFile );

			// CreateNew makes the open itself fail if a file appears between the existence check
			// and the open.
			var mode = FileMode.CreateNew;

			if ( File.Exists( destinationFile ) )
			{
				switch ( fileExistsOption )
				{
					case FileExistsFailOption.Fail:
						throw new PowerBiException( $"Power BI could not save the report because a file already exists at {destinationFile}. Delete this file or choose a different export option.", null );

					case FileExistsFailOption.Overwrite:
						mode = FileMode.Create;
						break;

					// Reached when the file appeared after the early skip check. The downloaded
					// data is not written.
					case FileExistsFailOption.Skip:
						return;

					default:
						throw new UnsupportedEnumValueException( fileExistsOption );
				}
			}

			// The stream is rewound only when it can seek. A non-seekable stream is copied from
			// its current position.
			if ( sourceStream.CanSeek )
			{
				sourceStream.Position = 0;
			}

			// Streamed asynchronously in chunks so large exports don't sit in memory and so the action honours cancellation.
			await using ( var destinationStream = new FileStream( destinationFile, mode, FileAccess.Write, FileShare.None ) )
			{
				// The buffer is 81920 bytes. The token is passed, so cancellation can stop the
				// copy between chunks and leave a partial file.
				await sourceStream.CopyToAsync( destinationStream, 81920, cancellationToken );
			}
		}

		/// <summary>
		/// Ensures that the destination directory exists.
		/// </summary>
		/// <param name="destinationFile">The destination file.</param>
		private static void ensureDirectoryExists( string destinationFile )
		{
			string directory = Path.GetDirectoryName( destinationFile );

			// A bare file name has no directory part, so nothing is created and the file goes to
			// the current directory. CreateDirectory also creates any missing parent folders.
			if ( !string.IsNullOrWhiteSpace( directory ) && !Directory.Exists( directory ) )
			{
				Directory.CreateDirectory( directory );
			}
		}

		/// <summary>
		/// Returns a well known extension for the export type so Power BI can determine the export format when a file has no extension provided.
		/// </summary>
		/// <param name="request">The export request.</param>
		/// <returns>The export extension.</returns>
		private static string getExtensionForExport( ExportReportToFileRequest request )
		{
			string extension;

			// Use known file extension from enums.
			if ( request.ReportType == PowerBiReportType.PowerBiReport )
			{
				// Only rendered exports read the rendered options. Every other report type uses
				// the paginated options, and a missing options object falls to pdf.
				extension = request.Rendered?.FileType switch
				{
					PowerBiRenderedExportFileType.Pdf => "pdf",
					PowerBiRenderedExportFileType.Pptx => "pptx",
					PowerBiRenderedExportFileType.Png => "png",
					_ => "pdf" // Fallback (should be never reached).
				};
			}
			else
			{
				extension = request.Paginated?.FileType switch
				{
					PowerBiPaginatedExportFileType.Csv => "csv",
					PowerBiPaginatedExportFileType.Xlsx => "xlsx",
					PowerBiPaginatedExportFileType.Pdf => "pdf",
					PowerBiPaginatedExportFileType.Doc => "doc",
					PowerBiPaginatedExportFileType.Mhtml => "mhtml",
					PowerBiPaginatedExportFileType.Ppt => "ppt",
					PowerBiPaginatedExportFileType.Xml => "xml",
					PowerBiPaginatedExportFileType.Bmp => "bmp",
					_ =>"pdf"
						// Fallback (should be never reached).
				};
			}
			// The switches yield names without a dot. The dot is added here so the result can be
			// appended directly to the file name.
			return prefixExtension( extension );
		}

		private static string prefixExtension( string extension )
		{
			// An empty extension falls back to pdf.
			if ( string.IsNullOrWhiteSpace( extension ) )
			{
				return "pdf";
			}
			if ( !extension.StartsWith( "." ) )
			{
				return "." + extension;
			}
			return extension;
		}

		/// <summary>
		/// Lists all workspaces.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <exception cref="System.OperationCanceledException">Thrown when 'request' is cancelled.</exception>
		/// <exception cref="Morph.DataDrivers.PowerBi.Client.PowerBiException">Thrown when Power BI request fails.</exception>
		public async Task<Field[]> ListWorkspacesAsync( CancellationToken cancellationToken )
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Get access token.
			var token = await this.AzureAuthenticator.GetAccessTokenAsync( cancellationToken );


			// Execute.
			using ( PowerBiClient client = new PowerBiClient( token ) )
			{

				var workspaces = await this._GetGroupsListAsync( client, cancellationToken );

				ColumnBuilder idColumn = new ColumnBuilder( "id" );
				ColumnBuilder nameColumn = new ColumnBuilder( "name" );
				ColumnBuilder isOnDedicatedCapacityColumn = new ColumnBuilder( "isOnDedicatedCapacity" );


				// Each workspace adds one cell to every column, so all columns keep the same row
				// count.
				foreach ( var workspace in workspaces )
				{
					idColumn.Add( Cell.ToText( workspace.Id.ToString() ) );
					nameColumn.Add( Cell.ToText( workspace.Name ) );
					isOnDedicatedCapacityColumn.Add( Cell.NewBoolean( workspace.IsOnDedicatedCapacity ) );
				}

				// Build result.
				Field[] fields = Enumerable
				.Empty<ColumnBuilder>()
				.Append( idColumn )
				.Append( nameColumn )
				.Append( isOnDedicatedCapacityColumn )
				.Select( a => a.ToField() )
				.ToArray();

				return fields;
			}
		}

		/// <summary>
		/// Lists all dataflows within the specified workspace.
		/// Documentation of API used: https://learn.microsoft.com/en-us/rest/api/power-bi/dataflows/get-dataflows-in-group
		/// </summary>
		/// <param name="request">The request (including workspaceId).</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		public async Task<Field[]> ListDataflowsAsync( ListDataflowsRequest request, CancellationToken cancellationToken )
		{
			if ( request == null )
			{
				throw new ArgumentNullException( nameof( request ) );
			}

			cancellationToken.ThrowIfCancellationRequested();

			// Get access token.
			var token = await this.AzureAuthenticator.GetAccessTokenAsync( cancellationToken );

			using ( PowerBiClient client = new PowerBiClient( token ) )
			{
				var workspace = await this.ResolveWorkspaceOrFailAsync( client, request.WorkspaceId, cancellationToken );
				// The dataflow list for the resolved workspace is built into the table as
				// returned, with no name filter.
				var dataflows = await this._GetDataflowsListAllAsync( client, workspace, cancellationToken );

				ColumnBuilder idColumn = new ColumnBuilder( "id" );
				ColumnBuilder nameColumn = new ColumnBuilder( "name" );
				ColumnBuilder modelUrlColumn = new ColumnBuilder( "modelUrl" );
				ColumnBuilder descriptionColumn = new ColumnBuilder( "description" );
				ColumnBuilder configuredByColumn = new ColumnBuilder( "configuredBy" );

				foreach ( var dataflow in dataflows )
				{
					idColumn.Add( Cell.ToText( dataflow.Id.ToString() ) );
					nameColumn.Add( Cell.ToText( dataflow.Name ) );
					modelUrlColumn.Add( Cell.ToText( dataflow.ModelUrl ) );
					descriptionColumn.Add( Cell.ToText( dataflow.Description ) );
					configuredByColumn.Add( Cell.ToText( dataflow.ConfiguredBy ) );
				}

				Field[] fields = Enumerable
					.Empty<ColumnBuilder>()
					.Append( idColumn )
					.Append( nameColumn )
					.Append( modelUrlColumn )
					.Append( descriptionColumn )
					.Append( configuredByColumn )
					.Select( a => a.ToField() )
					.ToArray();

				return fields;
			}
		}

		/// <summary>
		/// Lists all available datasets within the specified workspace.
		/// </summary>
		/// <param name="listDatasetsRequest">The request (including workspaceId).</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		public async Task<Field[]> ListDatasetsAsync( ListDatasetsRequest listDatasetsRequest, CancellationToken cancellationToken )
		{

			if ( listDatasetsRequest == null )
			{
				throw new ArgumentNullException( nameof( listDatasetsRequest ) );
			}

			cancellationToken.ThrowIfCancellationRequested();

			// Get access token.
			var token = await this.AzureAuthenticator.GetAccessTokenAsync( cancellationToken );


			// Execute.
			using ( PowerBiClient client = new PowerBiClient( token ) )
			{
				ResolvedWorkspaceId workspace = await this.ResolveWorkspaceOrFailAsync( client, listDatasetsRequest.WorkspaceId, cancellationToken );

				var datasets = await this.GetResultOrFail<DatasetsListResponseDto>(
					client,
					c => c.DatasetClient.GetDatasetsListAsync(
						workspace.WorkspaceGuid,
						cancellationToken: cancellationToken
						),
					cancellationToken

				);

				ColumnBuilder idColumn = new ColumnBuilder( "id" );
				ColumnBuilder nameColumn = new ColumnBuilder( "name" );
				ColumnBuilder storageModeColumn = new ColumnBuilder( "targetStorageMode" );
				ColumnBuilder isRefreshableColumn = new ColumnBuilder( "isRefreshable" );
				ColumnBuilder addRowsApiEnabledColumn = new ColumnBuilder( "addRowsApiEnabled" );
				ColumnBuilder configuredByColumn = new ColumnBuilder( "configuredBy" );

				// A null dataset list produces the six columns with zero rows rather than an
				// error.
				if ( datasets.Value != null )
				{
					foreach ( var dataset in datasets.Value )
					{
						idColumn.Add( Cell.ToText( dataset.Id ) );
						nameColumn.Add( Cell.ToText( dataset.Name ) );
						storageModeColumn.Add( Cell.ToText( dataset.TargetStorageMode ) );
						isRefreshableColumn.Add( Cell.NewBoolean( dataset.IsRefreshable ) );
						addRowsApiEnabledColumn.Add( Cell.NewBoolean( dataset.AddRowsApiEnabled ) );
						configuredByColumn.Add( Cell.ToText( dataset.ConfiguredBy ) );
					}
				}

				// Build result.
				Field[] fields = Enumerable
				.Empty<ColumnBuilder>()
				.Append( idColumn )
				.Append( nameColumn )
				.Append( storageModeColumn )
				.Append( isRefreshableColumn )
				.Append( addRowsApiEnabledColumn )
				.Append( configuredByColumn )

				.Select( a => a.ToField() )
				.ToArray();

				return fields;
			}
		}

		/// <summary>
		/// Truncates a dataset table.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <exception cref="System.NotImplementedException">Thrown when resulting action is not implemented.</exception>
		/// <exception cref="System.ArgumentNullException">Thrown when 'request' is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentException">Thrown when 'request' is invalid.</exception>
		/// <exception cref="System.OperationCanceledException">Thrown when 'request' is cancelled.</exception>
		/// <exception cref="Morph.DataDrivers.PowerBi.Client.PowerBiException">Thrown when Power BI request fails.</exception>
		public async Task TruncateTableAsync( TruncateTableRequest request, CancellationToken cancellationToken )
		{
			if ( request == null )
			{
				throw new ArgumentNullException( nameof( request ) );
			}
			cancellationToken.ThrowIfCancellationRequested();
			this.EnsureScope( PowerBiDriverOperationScopes.WriteOperations );

			// Prepare inputs.
			string datasetName = PowerBiHelper.PrepareDatasetName( request.DatasetName );
			string tableName = PowerBiHelper.PrepareTableName( request.TableName );

			// Get access token.
			var token = await this.AzureAuthenticator.GetAccessTokenAsync( cancellationToken );

			// Execute.
			using ( PowerBiClient client = new PowerBiClient( token ) )
			{
				// Resolve workspace.
				ResolvedWorkspaceId workspace = await this.ResolveWorkspaceOrFailAsync( client, request.WorkspaceId, cancellationToken );

				// Resolve dataset.
				DatasetMetadataDto dataset = await this.GetDatasetByNameOrNullAsync(
					client,
					workspace.WorkspaceGuid,
					datasetName,
					cancellationToken
					);

				// Dataset not found.
				if ( dataset == null )
				{
					// A missing dataset is handled by the request option. Skip ends quietly, and
					// only Fail reports the workspace as given in the request.
					switch ( request.DatasetNotFoundOption )
					{
						case PowerBiDatasetNotFoundOption.Skip:
							return;

						case PowerBiDatasetNotFoundOption.Fail:
							throw new Exception( $"Dataset '{datasetName}' not found in workspace '{request.WorkspaceId}'." );

						default:
							throw new NotImplementedException();
					}
				}

				// Resolve table.
				DatasetTablesListResponseDto tables = await this.GetResultOrFail(
					client,
					c => c.DatasetClient.GetTablesAsync(
						workspace.WorkspaceGuid,
						dataset.Id,
						cancellationToken
					),
					cancellationToken
					);

				// The table is matched case-insensitively, and the first match wins. Rows are then
				// deleted by the service's own table name, not by the user's spelling.
				DatasetTable table = tables.Value.FirstOrDefault(
					a => string.Equals( a.Name, tableName, StringComparison.InvariantCultureIgnoreCase )
					);

				// Table not found.
				if ( table == null )
				{
					// A missing table follows its own option, separate from the dataset option.
					// Any unmapped value throws.
					switch ( request.TableNotFoundOption )
					{
						case PowerBiTableNotFoundOption.Skip:
							return;

						case PowerBiTableNotFoundOption.Fail:
						{
							throw new Exception( $"Table '{tableName}' not found in dataset '{datasetName}' in workspace '{request.WorkspaceId}'." );
						}

						default:
							throw new NotImplementedException();
					}
				}

				try
				{
					// Delete rows.
					await this.GetResultOrFail(
						client,
						c => c.DatasetClient.DeleteRowsAsync(
							workspace.WorkspaceGuid,
							dataset.Id,
							table.Name,
							cancellationToken
						),
						cancellationToken
						);
				}
				catch ( PowerBiUnauthorizedException exception )
				{
					// Unauthorized responses are wrapped with the table, dataset and workspace
					// names and the access level needed.
					throw new PowerBiException(
						$"Access to table '{tableName}' in dataset '{datasetName}' in workspace '{request.WorkspaceId}' was denied. " +
						$"Make sure the connection performing the request has Member or Admin access.",
						exception
						);
				}
			}

		}

		/// <summary>
		/// Drops a dataset.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <exception cref="System.NotImplementedException">Thrown when resulting action is not implemented.</exception>
		/// <exception cref="System.ArgumentNullException">Thrown when 'request' is <c>null</c>.</exception>
		/// <exception cref="System.OperationCanceledException">Thrown when 'request' is cancelled.</exception>
		public Task DropDatasetAsync( DropDatasetRequest request, CancellationToken cancellationToken )
		{
			if ( request == null )
			{
				throw new ArgumentNullException( nameof( request ) );
			}
			cancellationToken.ThrowIfCancellationRequested();

			throw new NotImplementedException();
		}
	}
}
