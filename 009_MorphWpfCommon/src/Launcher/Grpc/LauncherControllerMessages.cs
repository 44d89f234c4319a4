namespace Morph.Wpf.Common.Launcher.Grpc {
    /// <summary>
    /// Protobuf message returned after a request to add a job. Ok is its only field.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class AddJobReply: global::Google.Protobuf.IMessage<global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply>, global::Google.Protobuf.IMessage, global::System.IEquatable<global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply>, global::Google.Protobuf.IDeepCloneable<global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply>, global::Google.Protobuf.IBufferMessage {
        global::Google.Protobuf.UnknownFieldSet unknownFields;
        /// <summary>
        /// One parser is shared by all callers, and its factory creates a fresh instance for each
        /// parse.
        /// </summary>
        private static readonly global::Google.Protobuf.MessageParser<global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply> parser = new global::Google.Protobuf.MessageParser<global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply>(() => new global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply());
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static global::Google.Protobuf.MessageParser<global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply> Parser { get => parser; }
        /// <summary>Field number for the "ok" field.</summary>
        public const int OkFieldNumber = 1;
        bool ok;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AddJobReply() {
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AddJobReply(global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply other) : this() {
            ok = other.ok;
            // Unknown fields are cloned along with the known ones, so fields this build does not
            // recognise survive a Clone() and a re-send.
            unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other.unknownFields);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor { get => global::Morph.Wpf.Common.Launcher.Grpc.LauncherControllerReflection.Descriptor.MessageTypes[1]; }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor { get => Descriptor; }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply Clone() => new global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply(this);
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Ok { get => ok; set => ok = value; }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) => Equals(other as global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply);
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply? other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (Ok != other.Ok) {
                return false;
            }
            // Two messages with the same Ok still differ if they carry different unknown fields.
            return object.Equals(unknownFields, other.unknownFields);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            int hash = 1;
            // Default values are left out of the hash, in step with the serializer skipping them.
            // Equal messages therefore hash alike.
            if (Ok) {
                hash ^= Ok.GetHashCode();
            }
            if (unknownFields != null) {
                hash ^= unknownFields.GetHashCode();
            }
            return hash;
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() => global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(global::Google.Protobuf.CodedOutputStream output) {
            output.WriteRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void global::Google.Protobuf.IBufferMessage.InternalWriteTo(ref global::Google.Protobuf.WriteContext output) {
            // False is the default value and is not written, so a reply with Ok false and no
            // unknown fields serializes to zero bytes.
            if (Ok) {
                output.WriteRawTag((byte)8);
                output.WriteBool(Ok);
            }
            if (unknownFields != null) {
                unknownFields.WriteTo(ref output);
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
            var size = 0;
            if (Ok) {
                // One byte for tag 8 and one byte for the bool varint. The result must match
                // exactly what InternalWriteTo emits for the same state.
                size += 1 + 1;
            }
            if (unknownFields != null) {
                size += unknownFields.CalculateSize();
            }
            return size;
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(global::Morph.Wpf.Common.Launcher.Grpc.AddJobReply? other) {
            if (other == null) {
                return;
            }
            // Only a true value is copied. Merging a message whose Ok is false never resets this
            // instance back to false.
            if (other.Ok) {
                Ok = other.Ok;
            }
            unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(unknownFields, other.unknownFields);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(global::Google.Protobuf.CodedInputStream input) {
            input.ReadRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void global::Google.Protobuf.IBufferMessage.InternalMergeFrom(ref global::Google.Protobuf.ParseContext input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0u) {
                // A wire type of 4 is an end-group tag. It ends this message when it is parsed as
                // a group inside a larger stream, so reading stops here instead of treating the
                // tag as a field.
                if ((tag & 7u) == 4u) {
                    return;
                }
                switch (tag) {
                    default:
                        unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFieldFrom(unknownFields, ref input);
                        break;
                    // Tag 8 is field 1 with wire type 0 (varint): (1 << 3) | 0. Any other tag,
                    // including field 1 sent with a different wire type, is kept in unknownFields
                    // rather than dropped.
                    case 8u: {
                        Ok = input.ReadBool();
                        break;
                    }
                }
            }
        }
    }
}

namespace Morph.Wpf.Common.Launcher.Grpc {
    /// <summary>
    /// Protobuf message that asks the launcher to queue a job by path. Path is its only field.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class AddJobRequest: global::Google.Protobuf.IMessage<global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest>, global::Google.Protobuf.IMessage, global::System.IEquatable<global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest>, global::Google.Protobuf.IDeepCloneable<global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest>, global::Google.Protobuf.IBufferMessage {
        global::Google.Protobuf.UnknownFieldSet unknownFields;
        private static readonly global::Google.Protobuf.MessageParser<global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest> parser = new global::Google.Protobuf.MessageParser<global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest>(() => new global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest());
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static global::Google.Protobuf.MessageParser<global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest> Parser { get => parser; }
        /// <summary>Field number for the "path" field.</summary>
        public const int PathFieldNumber = 1;
        string path = string.Empty;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AddJobRequest() {
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AddJobRequest(global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest other) : this() {
            path = other.path;
            unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other.unknownFields);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor { get => global::Morph.Wpf.Common.Launcher.Grpc.LauncherControllerReflection.Descriptor.MessageTypes[0]; }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor { get => Descriptor; }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest Clone() => new global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest(this);
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Path {
            get => path;
            set {
                // Null is rejected here. Use an empty string to mean "no path".
                path = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object? other) => Equals(other as global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest);
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest? other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (Path != other.Path) {
                return false;
            }
            return object.Equals(unknownFields, other.unknownFields);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            int hash = 1;
            // An empty path adds nothing to the hash, matching how the serializer skips default
            // values.
            if (Path.Length != 0) {
                hash ^= Path.GetHashCode();
            }
            if (unknownFields != null) {
                hash ^= unknownFields.GetHashCode();
            }
            return hash;
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() => global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(global::Google.Protobuf.CodedOutputStream output) {
            output.WriteRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void global::Google.Protobuf.IBufferMessage.InternalWriteTo(ref global::Google.Protobuf.WriteContext output) {
            // An empty path is the default and is not written, so the receiver cannot tell an
            // empty path from one that was never set.
            if (Path.Length != 0) {
                output.WriteRawTag((byte)10);
                output.WriteString(Path);
            }
            if (unknownFields != null) {
                unknownFields.WriteTo(ref output);
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
            var size = 0;
            if (Path.Length != 0) {
                // One byte for tag 10, plus the length prefix and the UTF-8 bytes that
                // ComputeStringSize counts.
                size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeStringSize(Path);
            }
            if (unknownFields != null) {
                size += unknownFields.CalculateSize();
            }
            return size;
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(global::Morph.Wpf.Common.Launcher.Grpc.AddJobRequest? other) {
            if (other == null) {
                return;
            }
            // Only a non-empty path overwrites the current one. Merging a message with an empty
            // path keeps the existing value.
            if (other.Path.Length != 0) {
                Path = other.Path;
            }
            unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(unknownFields, other.unknownFields);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(global::Google.Protobuf.CodedInputStream input) {
            input.ReadRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void global::Google.Protobuf.IBufferMessage.InternalMergeFrom(ref global::Google.Protobuf.ParseContext input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0u) {
                // A wire type of 4 is an end-group tag. It ends this message when it is parsed as
                // a group, so reading stops here.
                if ((tag & 7u) == 4u) {
                    return;
                }
                switch (tag) {
                    default:
                        unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFieldFrom(unknownFields, ref input);
                        break;
                    // Tag 10 is field 1 with wire type 2 (length-delimited): (1 << 3) | 2 = 10.
                    case 10u: {
                        Path = input.ReadString();
                        break;
                    }
                }
            }
        }
    }
}
