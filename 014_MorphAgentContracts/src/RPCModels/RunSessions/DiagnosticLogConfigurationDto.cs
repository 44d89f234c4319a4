/*
 * Protobuf union of diagnostic log settings. The abstract base lists its two subtypes under tags
 * 100 and 101, so the tag on the wire tells a receiver whether logging is disabled or written to a
 * file.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
[ProtoInclude(100, typeof(DiagnosticLogConfigurationDtoDisabled))]
[ProtoInclude(101, typeof(DiagnosticLogConfigurationDtoFlushInfoFile))]
public abstract class DiagnosticLogConfigurationDto { protected DiagnosticLogConfigurationDto(){} }

[ProtoContract]
public sealed class DiagnosticLogConfigurationDtoDisabled : DiagnosticLogConfigurationDto { public DiagnosticLogConfigurationDtoDisabled(){} }

[ProtoContract]
public sealed class DiagnosticLogConfigurationDtoFlushInfoFile : DiagnosticLogConfigurationDto
{
    [ProtoMember(1)]public string FullFilePath { get; set; }
    
    /// <summary>
    /// Lets callers build the file variant in one step; the parameterless constructor below is the
    /// one deserialization uses.
    /// </summary>
    public DiagnosticLogConfigurationDtoFlushInfoFile(string fullFilePath) { FullFilePath = fullFilePath; } 
    public DiagnosticLogConfigurationDtoFlushInfoFile() { }
}
