namespace Morph.Wpf.Common.Launcher.Grpc
{
    using Google.Protobuf;
    using Google.Protobuf.Reflection;
    using Google.Protobuf.WellKnownTypes;
    using global::Grpc.Core;
    using System.Threading.Tasks;

    /// <summary>
    /// The descriptor of the launcher's messages (AddJobRequest: string path = 1; AddJobReply: bool ok = 1), in
    /// the order their Descriptor properties read them.
    /// </summary>
    public static class LauncherControllerReflection
    {
        private static readonly FileDescriptor descriptor = Build();

        public static FileDescriptor Descriptor => descriptor;

        private static FileDescriptor Build()
        {
            var file = new FileDescriptorProto { Name = "LauncherController.proto", Package = "Morph.Wpf.Common.Launcher.Grpc", Syntax = "proto3" };
            file.MessageType.Add(Message("AddJobRequest", "path", FieldDescriptorProto.Types.Type.String));
            file.MessageType.Add(Message("AddJobReply", "ok", FieldDescriptorProto.Types.Type.Bool));
            return FileDescriptor.FromGeneratedCode(file.ToByteArray(), new FileDescriptor[0],
                new GeneratedClrTypeInfo(null, null, new[]
                {
                    new GeneratedClrTypeInfo(typeof(AddJobRequest), AddJobRequest.Parser, new[] { "Path" }, null, null, null, null),
                    new GeneratedClrTypeInfo(typeof(AddJobReply), AddJobReply.Parser, new[] { "Ok" }, null, null, null, null),
                }));
        }

        private static DescriptorProto Message(string name, string fieldName, FieldDescriptorProto.Types.Type type)
        {
            var message = new DescriptorProto { Name = name };
            message.Field.Add(new FieldDescriptorProto { Name = fieldName, JsonName = fieldName, Number = 1, Label = FieldDescriptorProto.Types.Label.Optional, Type = type });
            return message;
        }
    }

    /// <summary>
    /// The launcher's gRPC service: the launcher (LauncherControllerBase) queues a job file and reloads its
    /// settings at the desktop's request (LauncherControllerClient), over one unary call each.
    /// </summary>
    public static class LauncherController
    {
        private const string ServiceName = "Morph.Wpf.Common.Launcher.Grpc.LauncherController";

        private static Marshaller<T> MarshallerOf<T>(MessageParser<T> parser) where T : IMessage<T> =>
            Marshallers.Create(message => message.ToByteArray(), parser.ParseFrom);

        private static readonly Marshaller<AddJobRequest> AddJobRequestMarshaller = MarshallerOf(AddJobRequest.Parser);
        private static readonly Marshaller<AddJobReply> AddJobReplyMarshaller = MarshallerOf(AddJobReply.Parser);
        private static readonly Marshaller<Empty> EmptyMarshaller = MarshallerOf(Empty.Parser);

        private static Method<Empty, Empty> EmptyMethod(string name) => new Method<Empty, Empty>(MethodType.Unary, ServiceName, name, EmptyMarshaller, EmptyMarshaller);

        private static readonly Method<AddJobRequest, AddJobReply> AddJobMethod = new Method<AddJobRequest, AddJobReply>(MethodType.Unary, ServiceName, "AddJob", AddJobRequestMarshaller, AddJobReplyMarshaller);
        private static readonly Method<Empty, Empty> ReloadDataConnectorsMethod = EmptyMethod("ReloadDataConnectors");
        private static readonly Method<Empty, Empty> ReloadServerLinksMethod = EmptyMethod("ReloadServerLinks");
        private static readonly Method<Empty, Empty> ReloadSecuritySettingsMethod = EmptyMethod("ReloadSecuritySettings");
        private static readonly Method<Empty, Empty> ReloadLicenseInformationMethod = EmptyMethod("ReloadLicenseInformation");
        private static readonly Method<Empty, Empty> ShowMainWindowMethod = EmptyMethod("ShowMainWindow");

        /// <summary>
        /// The launcher's side; a call it does not override answers Unimplemented.
        /// </summary>
        public abstract class LauncherControllerBase
        {
            public virtual Task<AddJobReply> AddJob(AddJobRequest request, ServerCallContext context) => throw Unimplemented();

            public virtual Task<Empty> ReloadDataConnectors(Empty request, ServerCallContext context) => throw Unimplemented();

            public virtual Task<Empty> ReloadServerLinks(Empty request, ServerCallContext context) => throw Unimplemented();

            public virtual Task<Empty> ReloadSecuritySettings(Empty request, ServerCallContext context) => throw Unimplemented();

            public virtual Task<Empty> ReloadLicenseInformation(Empty request, ServerCallContext context) => throw Unimplemented();

            public virtual Task<Empty> ShowMainWindow(Empty request, ServerCallContext context) => throw Unimplemented();

            private static RpcException Unimplemented() => new RpcException(new Status(StatusCode.Unimplemented, string.Empty));
        }

        /// <summary>
        /// Registers the launcher's calls with a server (the named pipe server's binder).
        /// </summary>
        public static void BindService(ServiceBinderBase serviceBinder, LauncherControllerBase serviceImpl)
        {
            serviceBinder.AddMethod(AddJobMethod, new UnaryServerMethod<AddJobRequest, AddJobReply>(serviceImpl.AddJob));
            serviceBinder.AddMethod(ReloadDataConnectorsMethod, new UnaryServerMethod<Empty, Empty>(serviceImpl.ReloadDataConnectors));
            serviceBinder.AddMethod(ReloadServerLinksMethod, new UnaryServerMethod<Empty, Empty>(serviceImpl.ReloadServerLinks));
            serviceBinder.AddMethod(ReloadSecuritySettingsMethod, new UnaryServerMethod<Empty, Empty>(serviceImpl.ReloadSecuritySettings));
            serviceBinder.AddMethod(ReloadLicenseInformationMethod, new UnaryServerMethod<Empty, Empty>(serviceImpl.ReloadLicenseInformation));
            serviceBinder.AddMethod(ShowMainWindowMethod, new UnaryServerMethod<Empty, Empty>(serviceImpl.ShowMainWindow));
        }

        /// <summary>
        /// The desktop's side: each call blocks until the launcher answers.
        /// </summary>
        public class LauncherControllerClient : ClientBase<LauncherControllerClient>
        {
            public LauncherControllerClient(CallInvoker callInvoker) : base(callInvoker)
            {
            }

            protected LauncherControllerClient(ClientBaseConfiguration configuration) : base(configuration)
            {
            }

            public AddJobReply AddJob(AddJobRequest request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(AddJobMethod, null, options, request);

            public Empty ReloadDataConnectors(Empty request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(ReloadDataConnectorsMethod, null, options, request);

            public Empty ReloadServerLinks(Empty request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(ReloadServerLinksMethod, null, options, request);

            public Empty ReloadSecuritySettings(Empty request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(ReloadSecuritySettingsMethod, null, options, request);

            public Empty ReloadLicenseInformation(Empty request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(ReloadLicenseInformationMethod, null, options, request);

            public Empty ShowMainWindow(Empty request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(ShowMainWindowMethod, null, options, request);

            protected override LauncherControllerClient NewInstance(ClientBaseConfiguration configuration) => new LauncherControllerClient(configuration);
        }
    }
}
