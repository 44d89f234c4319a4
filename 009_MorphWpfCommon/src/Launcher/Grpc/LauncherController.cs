using Google.Protobuf.Reflection;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using System.Threading.Tasks;

namespace Morph.Wpf.Common.Launcher.Grpc
{
    /// <summary>
    /// The launcher control service that the messages beside it belong to: the calls of <see cref="ILauncherController"/>
    /// (add a job by path, reload settings, show the main window) as gRPC methods, with their base class for the
    /// service, their client and their binding.
    /// </summary>
    public static partial class LauncherController
    {
        internal const string ServiceName = "LauncherController";

        private static readonly Marshaller<AddJobRequest> AddJobRequestMarshaller = Marshallers.Create(m => Google.Protobuf.MessageExtensions.ToByteArray(m), AddJobRequest.Parser.ParseFrom);
        private static readonly Marshaller<AddJobReply> AddJobReplyMarshaller = Marshallers.Create(m => Google.Protobuf.MessageExtensions.ToByteArray(m), AddJobReply.Parser.ParseFrom);
        private static readonly Marshaller<Empty> EmptyMarshaller = Marshallers.Create(m => Google.Protobuf.MessageExtensions.ToByteArray(m), Empty.Parser.ParseFrom);

        private static readonly Method<AddJobRequest, AddJobReply> AddJobMethod = new(MethodType.Unary, ServiceName, "AddJob", AddJobRequestMarshaller, AddJobReplyMarshaller);
        private static readonly Method<Empty, Empty> ReloadDataConnectorsMethod = EmptyMethod("ReloadDataConnectors");
        private static readonly Method<Empty, Empty> ReloadServerLinksMethod = EmptyMethod("ReloadServerLinks");
        private static readonly Method<Empty, Empty> ReloadSecuritySettingsMethod = EmptyMethod("ReloadSecuritySettings");
        private static readonly Method<Empty, Empty> ReloadLicenseInformationMethod = EmptyMethod("ReloadLicenseInformation");
        private static readonly Method<Empty, Empty> ShowMainWindowMethod = EmptyMethod("ShowMainWindow");

        private static Method<Empty, Empty> EmptyMethod(string name) => new(MethodType.Unary, ServiceName, name, EmptyMarshaller, EmptyMarshaller);

        /// <summary>The service a launcher implements; a call it does not override answers Unimplemented.</summary>
        public abstract partial class LauncherControllerBase
        {
            public virtual Task<AddJobReply> AddJob(AddJobRequest request, ServerCallContext context) => throw Unimplemented();
            public virtual Task<Empty> ReloadDataConnectors(Empty request, ServerCallContext context) => throw Unimplemented();
            public virtual Task<Empty> ReloadServerLinks(Empty request, ServerCallContext context) => throw Unimplemented();
            public virtual Task<Empty> ReloadSecuritySettings(Empty request, ServerCallContext context) => throw Unimplemented();
            public virtual Task<Empty> ReloadLicenseInformation(Empty request, ServerCallContext context) => throw Unimplemented();
            public virtual Task<Empty> ShowMainWindow(Empty request, ServerCallContext context) => throw Unimplemented();

            private static RpcException Unimplemented() => new(new Status(StatusCode.Unimplemented, string.Empty));
        }

        /// <summary>Calls a launcher's service over a channel.</summary>
        public partial class LauncherControllerClient : ClientBase<LauncherControllerClient>
        {
            public LauncherControllerClient(ChannelBase channel) : base(channel) { }
            public LauncherControllerClient(CallInvoker callInvoker) : base(callInvoker) { }
            protected LauncherControllerClient(ClientBaseConfiguration configuration) : base(configuration) { }

            public virtual AddJobReply AddJob(AddJobRequest request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(AddJobMethod, null, options, request);
            public virtual Empty ReloadDataConnectors(Empty request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(ReloadDataConnectorsMethod, null, options, request);
            public virtual Empty ReloadServerLinks(Empty request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(ReloadServerLinksMethod, null, options, request);
            public virtual Empty ReloadSecuritySettings(Empty request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(ReloadSecuritySettingsMethod, null, options, request);
            public virtual Empty ReloadLicenseInformation(Empty request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(ReloadLicenseInformationMethod, null, options, request);
            public virtual Empty ShowMainWindow(Empty request, CallOptions options = default) => CallInvoker.BlockingUnaryCall(ShowMainWindowMethod, null, options, request);

            protected override LauncherControllerClient NewInstance(ClientBaseConfiguration configuration) => new(configuration);
        }

        /// <summary>Binds a service's calls to a server (the pipe server the launcher starts).</summary>
        public static void BindService(ServiceBinderBase serviceBinder, LauncherControllerBase serviceImpl)
        {
            serviceBinder.AddMethod(AddJobMethod, serviceImpl.AddJob);
            serviceBinder.AddMethod(ReloadDataConnectorsMethod, serviceImpl.ReloadDataConnectors);
            serviceBinder.AddMethod(ReloadServerLinksMethod, serviceImpl.ReloadServerLinks);
            serviceBinder.AddMethod(ReloadSecuritySettingsMethod, serviceImpl.ReloadSecuritySettings);
            serviceBinder.AddMethod(ReloadLicenseInformationMethod, serviceImpl.ReloadLicenseInformation);
            serviceBinder.AddMethod(ShowMainWindowMethod, serviceImpl.ShowMainWindow);
        }
    }

    /// <summary>
    /// The descriptor of the file that declares the launcher messages (AddJobRequest first, AddJobReply second, as
    /// their Descriptor properties read them) and the service.
    /// </summary>
    public static partial class LauncherControllerReflection
    {
        private static FileDescriptor descriptor;

        public static FileDescriptor Descriptor => descriptor ??= Build();

        private static FileDescriptor Build()
        {
            var file = new FileDescriptorProto { Name = "LauncherController.proto", Syntax = "proto3" };
            file.Dependency.Add("google/protobuf/empty.proto");
            file.Options = new Google.Protobuf.Reflection.FileOptions { CsharpNamespace = "Morph.Wpf.Common.Launcher.Grpc" };
            file.MessageType.Add(Message("AddJobRequest", "path", FieldDescriptorProto.Types.Type.String));
            file.MessageType.Add(Message("AddJobReply", "ok", FieldDescriptorProto.Types.Type.Bool));
            var service = new ServiceDescriptorProto { Name = LauncherController.ServiceName };
            service.Method.Add(new MethodDescriptorProto { Name = "AddJob", InputType = ".AddJobRequest", OutputType = ".AddJobReply" });
            foreach (string name in new[] { "ReloadDataConnectors", "ReloadServerLinks", "ReloadSecuritySettings", "ReloadLicenseInformation", "ShowMainWindow" })
                service.Method.Add(new MethodDescriptorProto { Name = name, InputType = ".google.protobuf.Empty", OutputType = ".google.protobuf.Empty" });
            file.Service.Add(service);
            return FileDescriptor.FromGeneratedCode(Google.Protobuf.MessageExtensions.ToByteArray(file),
                new[] { EmptyReflection.Descriptor },
                new GeneratedClrTypeInfo(null, null, new[]
                {
                    new GeneratedClrTypeInfo(typeof(AddJobRequest), AddJobRequest.Parser, new[] { "Path" }, null, null, null, null),
                    new GeneratedClrTypeInfo(typeof(AddJobReply), AddJobReply.Parser, new[] { "Ok" }, null, null, null, null),
                }));
        }

        private static DescriptorProto Message(string name, string field, FieldDescriptorProto.Types.Type type)
        {
            var message = new DescriptorProto { Name = name };
            message.Field.Add(new FieldDescriptorProto { Name = field, JsonName = field, Number = 1, Label = FieldDescriptorProto.Types.Label.Optional, Type = type });
            return message;
        }
    }
}
