/*
 * Encrypts and decrypts capsule payloads per space name, either as typed objects with their
 * runtime type or as raw bytes. A separate provider returns or creates a key byte array per space
 * name.
 */
using System;

namespace Morph.Server.BusinessLogic.Capsules;

public interface ICapsuleEncryptionKeyProvider
{
    byte[] GetOrCreateKey(string spaceName);
}

public interface ICapsulePayloadCodec
{
    byte[] Encrypt(string spaceName, object typedCapsule, Type capsuleType);

    object Decrypt(string spaceName, byte[] cipherBytes, Type capsuleType);

    byte[] EncryptBytes(string spaceName, byte[] plaintext);

    byte[] DecryptBytes(string spaceName, byte[] cipherBytes);
}
