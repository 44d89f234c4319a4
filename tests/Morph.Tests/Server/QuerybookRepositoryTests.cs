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

    // The list of the web console: the sort field asked for, in both directions; names sort without case.
    [Fact]
    public void The_list_sorts_by_the_field_asked_for_in_both_directions()
    {
        var folder = Directory.CreateTempSubdirectory("morph-qb-").FullName;
        var querybooks = new CatalogRepository(Path.Combine(folder, "catalog"), new ServerSpaceSetting(Path.Combine(folder, "repository.xml"), folder, folder)).GetQuerybookRepository();
        foreach (var (name, count) in new[] { ("beta", 2), ("Alpha", 0), ("gamma", 1) })
            querybooks.Create(name, "warehouse", "ann", Enumerable.Range(0, count).Select(i => new QuerybookQuery { Name = "q" + i, SqlText = "select 1" }).ToList());

        string List(QuerybookSortField field, Morph.CSContracts.SortOrder order) => string.Join(",", querybooks.List(0, 10, field, order).Select(b => b.Name));

        Assert.Equal("Alpha,beta,gamma", List(QuerybookSortField.Name, Morph.CSContracts.SortOrder.Ascending));
        Assert.Equal("beta,gamma,Alpha", List(QuerybookSortField.QueryCount, Morph.CSContracts.SortOrder.Descending));
    }
}
