using Morph.CSContracts.Catalog;
using Xunit;

namespace Morph.Tests.Drivers;

// The catalog SDK writes a result type as its service code and reads the code back from the item, search and related
// item answers.
public class CatalogDtoMapperTests
{
    [Fact]
    public void A_transformer_result_type_reads_back_from_its_code()
    {
        var code = CatalogDtoMapper.GetResultTypeName(CatalogResultType.Transformer);

        Assert.Equal(CatalogResultType.Transformer, CatalogDtoMapper.ParseResultType(code));
    }
}
