using System.Collections.Generic;
using System.IO;
using System.Linq;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Querybooks;
using Morph.Server.FSLogic.Models.Spaces;
using Xunit;

namespace Morph.Tests.Server;

// The querybooks of a space, kept in the space's catalog as the querybooks service opens them (the step after the
// licence check): a save of the queries from a view older than the last save is refused, unless it overwrites.
public class QuerybookRepositoryTests
{
    [Fact]
    public void A_save_of_the_queries_from_an_outdated_view_is_refused_unless_it_overwrites()
    {
        var folder = Directory.CreateTempSubdirectory("morph-qb-").FullName;
        var querybooks = new CatalogRepository(Path.Combine(folder, "catalog"), new ServerSpaceSetting(Path.Combine(folder, "repository.xml"), folder, folder)).GetQuerybookRepository();
        var opened = querybooks.Create("Sales", "warehouse", "ann", new List<QuerybookQuery> { new() { Name = "Totals", SqlText = "select 1" } });

        System.Threading.Thread.Sleep(5);
        var saved = querybooks.UpdateQueries(opened.Id, [new() { QueryId = opened.Queries[0].QueryId, Name = "Totals", SqlText = "select 2" }, new() { Name = "Rows", SqlText = "select 3" }], "bob", opened.UpdatedUTC, false);
        Assert.Equal(new[] { ("Totals", 0), ("Rows", 1) }, saved.Queries.Select(q => (q.Name, q.OrderIndex)));

        Assert.Throws<QuerybookConcurrencyConflictException>(() => querybooks.UpdateQueries(opened.Id, [], "ann", opened.UpdatedUTC, false));
        Assert.Empty(querybooks.UpdateQueries(opened.Id, [], "ann", opened.UpdatedUTC, true).Queries);
    }
}
