/*
 * Result of a project signature check as one of three subtypes: not supported, valid with
 * signature, editor and edit time, or mismatch with a reason. The ProtoInclude numbers 100 to 102
 * on the base tell the serializer which subtype was sent. For example, a valid result goes out as
 * the base message with field 101 wrapping fields 1 to 3 of ValidSignature. Adding a subtype needs
 * a new include number not already used.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.ProjectServices;

[ProtoContract]
[ProtoInclude(100, typeof(SignatureNotSupported))]
[ProtoInclude(101, typeof(ValidSignature))]
[ProtoInclude(102, typeof(SignatureMismatch))]
public abstract class ProjectSignatureVerificationResultDto
{
    [ProtoContract]
    public sealed class SignatureNotSupported
        : ProjectSignatureVerificationResultDto
    {
        /// <summary>
        /// Parameterless constructor for the serializer; this subtype has no fields, so its include
        /// number alone marks it.
        /// </summary>
        public SignatureNotSupported()
        {
        }
    }

    [ProtoContract]
    public sealed class ValidSignature
        : ProjectSignatureVerificationResultDto
    {
        [ProtoMember(1)]
        public string SignatureString
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public string EditedBy
        {
            get;
            set;
        }

        [ProtoMember(3)]
        public DateTime LastEdited
        {
            get;
            set;
        }

        public ValidSignature()
        {
        }
    }

    [ProtoContract]
    public sealed class SignatureMismatch
        : ProjectSignatureVerificationResultDto
    {
        [ProtoMember(1)]
        public string Reason
        {
            get;
            set;
        }

        public SignatureMismatch()
        {
        }
    }

    protected ProjectSignatureVerificationResultDto()
    {
    }
}
