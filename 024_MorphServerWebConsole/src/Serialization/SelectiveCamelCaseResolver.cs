/*
 * Resolves JSON contracts with camel-cased property names for types in Morph.Server.Dto or its
 * sub-namespaces, and with default names for all other types, including types with no namespace.
 */
using Newtonsoft.Json.Serialization;
using System;

namespace Morph.Server.WebConsole.Serialization;

public class SelectiveCamelCaseResolver() : DefaultContractResolver()
{
    private readonly CamelCasePropertyNamesContractResolver _camelCaseResolver = new CamelCasePropertyNamesContractResolver();
    private readonly DefaultContractResolver                _defaultResolver    = new DefaultContractResolver();

    protected override JsonContract CreateContract(Type objectType)
    {
        var     tn  = objectType.Namespace ?? string.Empty;
        // Requiring the trailing dot keeps a namespace such as Morph.Server.DtoX out.
        var     useCamelCase = tn.StartsWith("Morph.Server.Dto.") || tn.Equals("Morph.Server.Dto");

        return (useCamelCase ? _camelCaseResolver : _defaultResolver).ResolveContract(objectType);
    }
}
