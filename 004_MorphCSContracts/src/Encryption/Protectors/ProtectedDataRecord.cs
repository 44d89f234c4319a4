using System;
using System.Diagnostics;

namespace Morph.CSContracts.Encryption.Protectors
{
    /// <summary>
    /// Represents a single protection event:
    ///  - the objects that were protected (its "cyphertext")
    ///  - the entropy required to do so (if any)
    ///  - a container for the key the entropy was protected with (most likely the user's "Instance key" that was generated on the first DPAPI protection event)
    ///  - a container for the key the object was protected with (KEK, key-encryption key)
    ///  - a thumbprint for the KEK
    /// 
    /// Three scope types exist:
    ///  - DPAPI based scopes (user or machine level), in which case the entropy is always stored, and a instance DEK is stored
    ///  - OsAbstract/Direct mode - in which case no entropy nor instance key data is stored since these parameters are dictated by the OS in use
    ///  - MasterKey-mode, in which the entropy/uniquifier is stored, but neiter key provider nor key is stored; instead the global master key is used as DEK.
    /// </summary>
    public class ProtectedDataRecord
    {
        /// <summary>
        /// Cyphertext starts empty while the DEK and thumbprint start null. Validation treats both
        /// states the same.
        /// </summary>
        string cyphertext = string.Empty;

        /// <summary>
        /// The cyphertext (string "B64(AES-CBC-8b(UTF8(target)))" of whatever object was protected by this (logical) operation
        /// </summary>
        public string Cyphertext 
        { 
            get { return cyphertext; } 
            set { cyphertext = value; } 
        }


        string encryptedEntropyContainerSerialized = string.Empty;

        /// <summary>
        /// Holds a serialized version of a EncryptedContainer object as "Base64( UTF16BE ( Json(EncryptedContainerObs) ) )".
        /// The container object wraps entropy potentially holding uniqueness informationm, a-la the GUIDs used for inintialisation
        /// vectors in AES (Advanced Encyrption Standard) CBC mode ciphers. In practice, these GUIDs provide uniqueness for master
        /// key recored protection among multiple Morph EDs on a single machine.
        /// Should be null unless user scopemodel is used.
        /// </summary>
        public string EncryptedEntropyContainerSerialized 
        { 
            get { return encryptedEntropyContainerSerialized; } 
            set { encryptedEntropyContainerSerialized = value; } 
        }



        string encryptedDekBase64 = null;

        /// <summary>
        /// The key that was used for this operation encoded as "B64(AES-CBC-8b(kek, base64-contenthash(RawDdata)))",
        /// whose inner raw content holds the key for outer object "B64(AES-CBC-8b(UTF8(target)))").
        /// AES in CBC mode is employed. dek is shorthand for Data Encryption Key, DEK, whereas kek is
        /// shorthand for Key Encryption Key, KEK.
        /// </summary>
        public string EncryptedDekBase64 
        { 
            get { return encryptedDekBase64; } 
            set { encryptedDekBase64 = value; } 
        }


        string kekThumbprint = null;

        /// <summary>
        /// Thumbprint of the KeyEncyrptionKey (kek). Used to locate the correct key during operations such as Unprotect(..),
        /// in the event multiple keys are available for processing the records.
        /// Should be null unless user scopemodel is used.
        /// </summary>
        public string KekThumbprint 
        { 
            get { return kekThumbprint; } 
            set { kekThumbprint = value; } 
        }


        /// <summary>
        /// May be called to validate Base64 strings. If on debug, assertion exceptions will be thrown when non-null
        /// invalid base64 strings are detected.
        /// </summary>
        [Conditional("DEBUG")]
        public void Debug_Validate()
        {
            // Because of [Conditional("DEBUG")], calls to this method are compiled away in release
            // builds, so these checks run only in DEBUG builds.
            ValidateBase64(Cyphertext, "Cyphertext");
            ValidateBase64(EncryptedDekBase64, "EncryptedDekBase64");
            ValidateBase64(EncryptedEntropyContainerSerialized, "EncryptedEntropyContainerSerialized");       
        }


        /// <summary>
        /// Accepts null, empty, plain Base64, or anything EncryptedContainer.FromBase64String turns
        /// into a non-null container. It throws only when none of these holds.
        /// </summary>
        internal static void ValidateBase64(string s, string description)
        {
            // Unset fields pass, so a record that leaves optional parts null or empty validates.
            if (string.IsNullOrEmpty(s))
            {
                return;
            }

            var isBase64 = false;
            try
            {
                Convert.FromBase64String(s);
                isBase64 = true;
            }
            catch (FormatException) 
            {
                isBase64 = false;
            }

            if (isBase64)
            {
                return;
            }

            // This is a fallback for strings that fail plain Base64 decoding. Any exception from
            // container parsing counts as "not a container" rather than propagating.
            var isEncryptedContainer = false;
            try
            {
                var container = EncryptedContainer.FromBase64String(s);
                isEncryptedContainer = container != null;
            }
            catch (Exception)
            {
                isEncryptedContainer = false;
            }

            // isBase64 is always false here because of the early return, so only the container
            // result decides.
            if (!isBase64 && !isEncryptedContainer)
            {
                throw new InvalidOperationException(description + " = null, not empty, nor valid Base64 string.");
            }
        }
    }
}
