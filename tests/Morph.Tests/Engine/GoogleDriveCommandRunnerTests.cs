using System;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The Google Drive command runner as the dispatch calls it, against Drive answers of a server on 127.0.0.1.
[Collection("Drive base URI")]
public class GoogleDriveCommandRunnerTests
{
    [Fact]
    public void List_files_returns_the_folder_listing_as_columns()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        Morph.DataDrivers.GoogleApi.Drive.GoogleDriveUtil.DriveBaseUri = baseUrl + "/drive/v3/";
        using var stop = new CancellationTokenSource();
        _ = GoogleSheetsImportRunnerTests.Serve(listener, url =>
        {
            if (url.StartsWith("/drive/v3/files/root"))
                return "{\"id\":\"root0\",\"name\":\"My Drive\",\"mimeType\":\"application/vnd.google-apps.folder\"}";
            if (url.StartsWith("/drive/v3/files?"))
                return "{\"files\":[{\"id\":\"f1\",\"name\":\"a.csv\",\"mimeType\":\"text/csv\",\"parents\":[\"root0\"],\"createdTime\":\"2024-01-02T03:04:05Z\",\"modifiedTime\":\"2024-01-02T03:04:05Z\"}]}";
            return null;
        }, stop.Token);
        var action = new GoogleDriveCommandAction();
        action.CommandListFiles.RemoteFolderPath = new TypifiedText(TypifiedTextType.Text) { Value = "/" };
        var context = ConnectorRunnerTests.Place(action, action, GoogleSheetsImportRunnerTests.AuthorizedConnector());

        var fields = ActionCommandDispatcher.RunGoogleDriveCommand(context, action);
        stop.Cancel();

        Assert.Equal(Cell.NewText("a.csv"), Assert.Single(fields)[0]);
    }

    [Fact]
    public void Download_file_writes_the_file_content_into_the_local_folder()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        Morph.DataDrivers.GoogleApi.Drive.GoogleDriveUtil.DriveBaseUri = baseUrl + "/drive/v3/";
        using var stop = new CancellationTokenSource();
        _ = GoogleSheetsImportRunnerTests.Serve(listener, url =>
        {
            if (url.StartsWith("/drive/v3/files/root"))
                return "{\"id\":\"root0\",\"name\":\"My Drive\",\"mimeType\":\"application/vnd.google-apps.folder\"}";
            if (url.StartsWith("/drive/v3/files?"))
                return "{\"files\":[{\"id\":\"f1\",\"name\":\"a.csv\",\"mimeType\":\"text/csv\",\"size\":\"3\",\"parents\":[\"root0\"]}]}";
            // The Drive client asks for a file's content once with alt=media.
            return url == "/drive/v3/files/f1?supportsAllDrives=true&alt=media" ? "a,b" : null;
        }, stop.Token);
        var folder = System.IO.Directory.CreateTempSubdirectory("morph-drive-").FullName;
        var action = new GoogleDriveCommandAction { CommandType = GoogleDriveCommandType.DownloadFile };
        action.CommandDownloadFile.RemoteFilePath = new TypifiedText(TypifiedTextType.Text) { Value = "/a.csv" };
        action.CommandDownloadFile.LocalFolderPath = new TypifiedPath(folder, TypifiedPathType.Path, true);
        var context = ConnectorRunnerTests.Place(action, action, GoogleSheetsImportRunnerTests.AuthorizedConnector());

        ActionCommandDispatcher.RunGoogleDriveCommand(context, action);
        stop.Cancel();

        Assert.Equal("a,b", System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "a.csv")));
    }

    [Fact]
    public void Delete_through_a_read_only_connector_is_refused()
    {
        var action = new GoogleDriveCommandAction { CommandType = GoogleDriveCommandType.DeleteFile };
        var context = ConnectorRunnerTests.Place(action, action, GoogleSheetsImportRunnerTests.AuthorizedConnector());

        Assert.Throws<InvalidOperationException>(() => ActionCommandDispatcher.RunGoogleDriveCommand(context, action));
    }
}
