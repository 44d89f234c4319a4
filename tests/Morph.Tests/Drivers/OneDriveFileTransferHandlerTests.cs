using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Xunit;

namespace Morph.Tests.Drivers;

public class OneDriveFileTransferHandlerTests
{
    /// <summary>The remote path an upload goes to (the transfer client joins the chosen folder and the local file's
    /// name through the handler) is drive-relative with one separator, whatever slashes the user typed; the root gives the bare name.</summary>
    [Fact]
    public void Upload_target_joins_folder_and_file_name_with_one_slash()
    {
        var handler = new OneDriveFileTransferHandler(new OneDriveDataConnector(), NoFileSessionPool.Instance);

        Assert.Equal("Reports/2024/data.csv", handler.PathCombine("\\Reports\\2024\\", "/data.csv"));
        Assert.Equal("data.csv", handler.PathCombine("/", "data.csv"));
    }
}
