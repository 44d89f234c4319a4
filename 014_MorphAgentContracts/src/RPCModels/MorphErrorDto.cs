using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Error report. ProtoInclude tag 100 lets a MorphParameterErrorDto round-trip as its subtype.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(MorphParameterErrorDto))]
    public class MorphErrorDto
    {
        /// <summary>
        /// An error message.
        /// </summary>
        [ProtoMember(1)]
        public string Message { get; set; }

        /// <summary>
        /// The exception, if an exception is thrown.
        /// </summary>
        [ProtoMember(2)]
        public ExceptionDto Exception { get; set; }

        /// <summary>
        /// The location of the error.
        /// </summary>
        [ProtoMember(3)]
        public MorhpLocationDto Location { get; set; }

        /// <summary>
        /// Inner error messages.
        /// </summary>
        [ProtoMember(4)]
        public string[] InnerMessages { get; set; } = Array.Empty<string>();
    }
}
