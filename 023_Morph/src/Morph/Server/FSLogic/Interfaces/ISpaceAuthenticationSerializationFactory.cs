/*
 * Declares a contract that turns a space's name and an XML authentication element into a
 * SpaceAuthentication model.
 */
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Interfaces
{
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface ISpaceAuthenticationSerializationFactory
    {
        global::Morph.Server.FSLogic.Models.Spaces.SpaceAuthentication FromXml(string spaceName, XElement auth);
    }
}
