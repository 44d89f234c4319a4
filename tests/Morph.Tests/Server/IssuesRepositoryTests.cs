using System;
using System.IO;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Boards.Repository;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models.Spaces;
using Xunit;

namespace Morph.Tests.Server;

// The issues of a space, kept in the space's catalog as the issues service opens them: an edit sent with the ETag read
// before the issue was archived and restored is refused, as an edit of any other outdated copy is.
public class IssuesRepositoryTests
{
    [Fact]
    public void An_edit_with_the_etag_read_before_a_restore_is_refused()
    {
        var folder = Directory.CreateTempSubdirectory("morph-issues-").FullName;
        var issues = new CatalogRepository(Path.Combine(folder, "catalog"), new ServerSpaceSetting(Path.Combine(folder, "repository.xml"), folder, folder)).GetIssuesRepository();
        var (id, boardId) = (Guid.NewGuid(), Guid.NewGuid());
        issues.Create(id, new IssueEntity
        {
            Slug = "OPS-1", Title = "Disk full", BoardId = boardId, IssueType = new IssueTypeEntity { Id = "AR" },
            State = new IssueStateEntity { Id = "NOA" }, SystemState = new IssueSystemState.ActiveState(),
        });
        var opened = issues.Get(id)!;

        issues.ArchiveIssuesForBoard(boardId);
        issues.Restore(new[] { new IssuesRepository.RestoreIssueRequest { IssueId = id, Slug = "OPS-1" } });
        opened.Title = "Disk full on node 2";

        Assert.Equal(0, issues.Update(id, opened, opened.ETag));
        Assert.Equal("Disk full", issues.Get(id)!.Title);
    }
}
