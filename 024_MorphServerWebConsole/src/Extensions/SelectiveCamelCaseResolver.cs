/*
 * Json.NET contract resolver that gives camelCase property names only to types whose namespace
 * contains "Morph.Server.Dto."; a null namespace, or Morph.Server.Dto itself without the trailing
 * dot, keeps default naming.
 */
using Newtonsoft.Json.Serialization;

namespace Morph.Server.WebConsole.Extensions;

public class SelectiveCamelCaseResolver : DefaultContractResolver
{
    public override JsonContract ResolveContract( Type type )
    {
        if ( !( type.Namespace?.Contains( "Morph.Server.Dto." ) ?? false ) )
        {
            return _defaultResolver.ResolveContract( type );
        }

        return _camelCaseResolver.ResolveContract( type );
    }

    private readonly CamelCasePropertyNamesContractResolver _camelCaseResolver = new CamelCasePropertyNamesContractResolver();

    private readonly DefaultContractResolver _defaultResolver = new DefaultContractResolver();
}
