using System.Data;
using System.IO;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Models.Spaces;
using Xunit;

namespace Morph.Tests.Server;

// A space's catalog as the catalog service writes it (the step after the licence check): an item renamed or moved onto a
// name its folder holds, with the collision case the catalog API's rename and move take by default (ChangeName), keeps
// the other item and gets the first free name.
public class CatalogRepositoryTests
{
    private static (CatalogRepository Catalog, CatalogEntity Sales, CatalogEntity Costs) TwoLinks()
    {
        var folder = Directory.CreateTempSubdirectory("morph-catalog-").FullName;
        var catalog = new CatalogRepository(Path.Combine(folder, "catalog"), new ServerSpaceSetting(Path.Combine(folder, "repository.xml"), folder, folder));
        CatalogEntity Link(string name) => catalog.CreateItem(new CatalogEntity
        {
            DisplayName = name, Type = CatalogEntityType.StaticLink, ResultDetail = new CatalogStaticUriResult { URL = "https://example.org/" + name },
        }, null, "ann");
        return (catalog, Link("Sales"), Link("Costs"));
    }

    [Fact]
    public void An_item_renamed_onto_a_taken_name_gets_the_first_free_name()
    {
        var (catalog, sales, costs) = TwoLinks();

        var renamed = catalog.RenameItem(costs.Id, "Sales", CatalogSetItemOptions.OnCollision.ChangeName, "bob");

        Assert.Equal("Sales 2", renamed.DisplayName);
        Assert.Equal("Sales 2", catalog.Get(costs.Id).DisplayName);
        Assert.Equal("Sales", catalog.Get(sales.Id).DisplayName);
    }

    [Fact]
    public void An_item_moved_onto_a_taken_name_gets_the_first_free_name()
    {
        var (catalog, sales, _) = TwoLinks();
        var archive = catalog.CreateDirectory("Archive", null, "ann");
        catalog.MoveItem(sales.Id, archive.Id, CatalogSetItemOptions.OnCollision.Fail, "ann");
        var newSales = catalog.CreateItem(new CatalogEntity
        {
            DisplayName = "Sales", Type = CatalogEntityType.StaticLink, ResultDetail = new CatalogStaticUriResult { URL = "https://example.org/new" },
        }, null, "ann");

        var moved = catalog.MoveItem(newSales.Id, archive.Id, CatalogSetItemOptions.OnCollision.ChangeName, "bob");

        Assert.Equal("Archive\\Sales 2", moved.FullPath);
        Assert.Equal("Sales 2", catalog.Get(newSales.Id).DisplayName);
        Assert.Equal("Archive\\Sales", catalog.Get(sales.Id).FullPath);
    }

    // A directory moved under one of its own subdirectories would leave the catalog with a parent cycle, cut off from
    // the root; the move is refused and the tree stays as it was.
    [Fact]
    public void A_directory_moved_into_its_own_subdirectory_is_refused()
    {
        var (catalog, _, _) = TwoLinks();
        var reports = catalog.CreateDirectory("Reports", null, "ann");
        var year = catalog.CreateDirectory("2026", reports.Id, "ann");

        Assert.Throws<ConstraintException>(() => catalog.MoveDirectory(reports.Id, year.Id, "bob", CatalogSetItemOptions.OnCollision.Fail));
        Assert.Equal("Reports\\2026\\", catalog.Get(year.Id).FullPath);
    }

    // The search looks names up without their accents, so a search for "cafe" finds the item named "Café".
    [Fact]
    public void A_search_without_accents_finds_an_item_named_with_them()
    {
        var (catalog, _, _) = TwoLinks();
        var cafe = catalog.CreateItem(new CatalogEntity
        {
            DisplayName = "Café", Type = CatalogEntityType.StaticLink, ResultDetail = new CatalogStaticUriResult { URL = "https://example.org/cafe" },
        }, null, "ann");

        var (items, _) = catalog.Search(new[] { new CatalogSearchToken { TokenKind = CatalogSearchTokenKind.Freetext, Needle = "cafe" } },
            CatalogSearchScope.Build(CatalogSearchScope.ScopeId.Everywhere, null), false, 0, 10);

        Assert.Equal(cafe.Id, Assert.Single(items).Entity.Id);
    }
}
