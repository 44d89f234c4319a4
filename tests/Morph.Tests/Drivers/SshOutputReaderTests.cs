using System.IO;
using System.Text;
using System.Threading.Tasks;
using Morph.DataDrivers.Ssh;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class SshOutputReaderTests
{
    [Fact]
    public async Task A_read_returns_whole_lines_and_keeps_the_unfinished_tail_for_the_flush()
    {
        using var reader = new SshOutputReader(new MemoryStream(Encoding.UTF8.GetBytes("first\nsecond\npart")));

        Assert.Equal("first\nsecond\n", await reader.ReadAsync());
        Assert.Equal("part", await reader.ReadAsync(flushBuffer: true));
    }
}
