/*
 * Declares string encryption and decryption helpers for AES-256 with byte-array keys; decryption
 * takes its input as a Base64 string.
 */
using Ply;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface ICryptoUtil
{
    public string EncryptAes256StringSalted(string originalValue, byte[] key);
    /// <summary>
    /// Takes a key-encryption key rather than the key used directly by the salted pair.
    /// </summary>
    public string EncryptAes256StringDek(string plainText, byte[] kek);
    public string DecryptAes256StringSalted(string base64Encrypted, byte[] key);

}
