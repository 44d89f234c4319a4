/*
 * Stores the SFTP server host key, with operations to fetch it, generate a new one, replace it and
 * remove it. Importing from a stream and exporting by public-key hash return an F# Result, which
 * holds either the key or the failure as an Exception value.
 */
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Model.SftpServer;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public interface ISftpServerHostKeyStore
{
    SftpServerHostKey FetchStoredKey();
    SftpServerHostKey GenerateNewKey();

    FSharpResult<SftpServerHostKey, Exception> ImportKey(MemoryStream stream);

    FSharpResult<SftpServerHostKeyTransportable, Exception> ExportKey(string publicKeyHash);

    void RemoveStoredKey();
    void UpdateStoredKey(SftpServerHostKey sftpServerHostKey);
}
