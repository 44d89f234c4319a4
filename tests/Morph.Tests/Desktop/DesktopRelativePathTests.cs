using Xunit;

namespace Morph.Tests.Desktop;

// A file picked in the desktop's file boxes (007 FileTextBox, 010 TypifiedFolderPathControl) is kept relative to the
// project folder only when it lies inside that folder (RelativePathHelper.ConvertToRelativePathIfInProjectDirectory).
public class DesktopRelativePathTests
{
    [Fact]
    public void A_file_in_a_sibling_folder_named_like_the_project_folder_stays_absolute()
    {
        Assert.Equal(@"sub\x.csv", RelativePathHelper.ConvertToRelativePathIfInProjectDirectory("/data/proj/sub/x.csv", "/data/proj/a.proj"));
        Assert.Equal("/data/proj2/x.csv", RelativePathHelper.ConvertToRelativePathIfInProjectDirectory("/data/proj2/x.csv", "/data/proj/a.proj"));
    }
}
