// Stand-in for the GrpcDotNetNamedPipes package (gRPC over named pipes), which NuGet does not serve: written from
// its callers (013 LauncherService.cs, 010 Morph/LauncherClient.cs). The pipe endpoint and the frames a call sends
// over it. .NET pipes are Windows named pipes on Windows and Unix domain sockets elsewhere.
using System;
using System.IO;
using System.Text;

namespace GrpcDotNetNamedPipes
{
    internal static class PipeFrames
    {
        /// <summary>The one pipe a server and its channels meet on, named by both of their names.</summary>
        internal static string PipeName(string serverName, string pipeName) => serverName + "." + pipeName;

        internal static void WriteRequest(Stream stream, string method, byte[] payload)
        {
            var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true);
            writer.Write(method);
            writer.Write(payload.Length);
            writer.Write(payload);
            writer.Flush();
        }

        internal static (string Method, byte[] Payload) ReadRequest(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true);
            string method = reader.ReadString();
            return (method, reader.ReadBytes(reader.ReadInt32()));
        }

        internal static void WriteResponse(Stream stream, int statusCode, string detail, byte[] payload)
        {
            var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true);
            writer.Write(statusCode);
            writer.Write(detail ?? string.Empty);
            writer.Write(payload.Length);
            writer.Write(payload);
            writer.Flush();
        }

        internal static (int StatusCode, string Detail, byte[] Payload) ReadResponse(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true);
            int statusCode = reader.ReadInt32();
            string detail = reader.ReadString();
            return (statusCode, detail, reader.ReadBytes(reader.ReadInt32()));
        }
    }
}
