using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Helper;

/// <summary>
/// Grants read access to a certificate's private key for a specific Windows account.
/// <para>
/// Supports both CNG (Key Storage Provider, used by <c>RSACng</c> / ECDsaCng) and
/// legacy CAPI (<c>RSACryptoServiceProvider</c> / <c>DSACryptoServiceProvider</c>).
/// </para>
/// <para>
/// The caller must have the privilege to modify the DACL of the key container
/// (either the owner, LocalSystem, or an account that already has WRITE_DAC permission).
/// In practice this means the current process should run elevated (Administrator).
/// </para>
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public static class PrivateKeyAccessGranter
{
    // -------------------------------------------------------------------------
    // CNG constants
    // -------------------------------------------------------------------------

    private const string NCRYPT_SECURITY_DESCR_PROPERTY = "Security Descr";
    private const string NCRYPT_SECURITY_DESCR_SUPPORT_PROPERTY = "Security Descr Support";

    /// <summary>SECURITY_INFORMATION value for DACL. Required when calling NCryptSetProperty.</summary>
    private const int DACL_SECURITY_INFORMATION = 0x00000004;

    /// <summary>Persist the change to the key container even after the provider handle is closed.</summary>
    private const int NCRYPT_PERSIST_FLAG = unchecked((int)0x80000000);

    /// <summary>Open/operate in the machine key store (HKLM) rather than the user store (HKCU).</summary>
    private const int NCRYPT_MACHINE_KEY_FLAG = 0x00000020;

    /// <summary>Do not show any UI to the user.</summary>
    private const int NCRYPT_SILENT_FLAG = 0x00000040;

    // Access mask constants (from WinCrypt / CNG)
    private const int GENERIC_READ = unchecked((int)0x80000000);
    private const int FILE_GENERIC_READ = 0x00120089;

    /// <summary>
    /// Combination of GENERIC_READ | FILE_GENERIC_READ | GENERIC_ALL, matching what the community
    /// uses to check Deny entries. Represents read access at any level.
    /// </summary>
    private const int READ_ACCESS_MASK = GENERIC_READ | FILE_GENERIC_READ | 0x10000000; // 0x80000000 | 0x00120089 | GENERIC_ALL

    // -------------------------------------------------------------------------
    // CSP constants (legacy CryptoAPI)
    // -------------------------------------------------------------------------

    /// <summary>Provider parameter: security descriptor of the key container.</summary>
    private const uint PP_KEYSET_SEC_DESCR = 0x00000008;

    /// <summary>Open/operate in the machine key store (HKLM) for CAPI.</summary>
    private const uint CRYPT_MACHINE_KEYSET = 0x00000020;

    /// <summary>Do not show any UI to the user (CAPI).</summary>
    private const uint CRYPT_SILENT = 0x00000040;

    // Flags for CryptAcquireCertificatePrivateKey
    private const uint CRYPT_ACQUIRE_SILENT_FLAG = 0x00000040;
    private const uint CRYPT_ACQUIRE_ALLOW_NCRYPT_KEY_FLAG = 0x00010000;
    private const uint CRYPT_ACQUIRE_PREFER_NCRYPT_KEY_FLAG = 0x00020000;
    private const uint CRYPT_ACQUIRE_ONLY_NCRYPT_KEY_FLAG = 0x00040000;

    // dwKeySpec return value indicating CNG was used
    private const uint CERT_NCRYPT_KEY_SPEC = 0xFFFFFFFF;

    // -------------------------------------------------------------------------
    // NCrypt P/Invoke
    // -------------------------------------------------------------------------

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    private static extern int NCryptOpenStorageProvider(
        out IntPtr phProvider,
        string pszProviderName,
        int dwFlags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    private static extern int NCryptOpenKey(
        IntPtr hProvider,
        out IntPtr phKey,
        string pszKeyName,
        int dwLegacyKeySpec,
        int dwFlags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    private static extern int NCryptGetProperty(
        IntPtr hObject,
        string pszProperty,
        [Out] byte[]? pbOutput,
        int cbOutput,
        out int pcbResult,
        int dwFlags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    private static extern int NCryptSetProperty(
        IntPtr hObject,
        string pszProperty,
        byte[] pbInput,
        int cbInput,
        int dwFlags);

    [DllImport("ncrypt.dll")]
    private static extern int NCryptFreeObject(IntPtr hObject);

    // -------------------------------------------------------------------------
    // CAPI P/Invoke
    // -------------------------------------------------------------------------

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CryptAcquireContext(
        out IntPtr phProv,
        string? pszContainer,
        string? pszProvider,
        uint dwProvType,
        uint dwFlags);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool CryptReleaseContext(
        IntPtr hProv,
        uint dwFlags);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool CryptGetProvParam(
        IntPtr hProv,
        uint dwParam,
        [Out] byte[]? pbData,
        ref uint pdwDataLen,
        uint dwFlags);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool CryptSetProvParam(
        IntPtr hProv,
        uint dwParam,
        byte[] pbData,
        uint dwFlags);

    [DllImport("crypt32.dll", SetLastError = true)]
    private static extern bool CryptAcquireCertificatePrivateKey(
        IntPtr pCert,
        uint dwFlags,
        IntPtr pvParameters,
        out IntPtr phCryptProvOrNCryptKey,
        out uint pdwKeySpec,
        out bool pfCallerFreeProvOrNCryptKey);

    // -------------------------------------------------------------------------
    // Public API — CHECK
    // -------------------------------------------------------------------------

    /// <summary>
    /// Checks whether the specified Windows account (by name) has read access to the
    /// private key of the certificate with the given thumbprint.
    /// <para>
    /// Searches only <c>LocalMachine\My</c>, no network access or AD queries needed.
    /// Returns a specific <see cref="CertAccessCheckResult"/> subtype telling you
    /// exactly why access is not available (no key, key not found, access not granted,
    /// etc.) — no CN blacklist or trust chain validation is performed.
    /// </para>
    /// </summary>
    /// <param name="thumbprint">Certificate thumbprint (hex, case-insensitive, spaces allowed).</param>
    /// <param name="accountName">Account name or SID string in format "DOMAIN\User" or "S-1-5-...".
    /// Must match the same account format used in <see cref="GrantPrivateKeyAccess"/>.</param>
    /// <param name="silent">No UI prompts.</param>
    public static CertAccessCheckResult CheckPrivateKeyAccess(
        string thumbprint,
        string accountName,
        bool silent = true)
    {
        try
        {
        // 1. Find certificate – search in LocalMachine\My only.
        if (!TryFindCertificateInLocalMachineMy(thumbprint, out var cert))
        {
            return new CertAccessCheckResult.CertificateNotFound();
        }

        using (cert)
        {
            if (!cert.HasPrivateKey)
            {
                return new CertAccessCheckResult.NoPrivateKey();
            }

            // The SID is resolved before the key is opened. An unknown account fails here and the
            // key handle is never acquired.
            var sid = ResolveSid(accountName);

            // 2. Open key and read SD 
            IntPtr handle = IntPtr.Zero;

            // ALLOW_NCRYPT lets the call return a CNG key handle as well as a CAPI provider.
            // keySpec then equals CERT_NCRYPT_KEY_SPEC for CNG, and every later call must branch
            // on it.
            uint capiFlags = CRYPT_ACQUIRE_ALLOW_NCRYPT_KEY_FLAG;
            if (silent)
                capiFlags |= CRYPT_SILENT;

            if (!CryptAcquireCertificatePrivateKey(
                    cert.Handle,
                    capiFlags,
                    IntPtr.Zero,
                    out handle,
                    out uint keySpec,
                    out bool callerFree))
            {
                // Cannot open key container at all – likely no key or no read permission.
                return new CertAccessCheckResult.CannotAcquireKey();
            }

            try
            {
                byte[] sdBuffer;
                // read SD from CNG key 
                if (keySpec == CERT_NCRYPT_KEY_SPEC)
                {
                    // This is the two-call pattern: the first call has a null buffer and only
                    // reports the size, and the second fills a buffer of that size.
                    int dwSize;

                    // Request SD into SDBuffer
                    int sdSizeRes = NCryptGetProperty(handle, NCRYPT_SECURITY_DESCR_PROPERTY,
                        null, 0, out dwSize, DACL_SECURITY_INFORMATION);

                    if (sdSizeRes != 0)
                    {
                        return new CertAccessCheckResult.CannotReadSecurityDescriptor();
                    }

                    sdBuffer = new byte[dwSize];
                    int sdRes = NCryptGetProperty(handle, NCRYPT_SECURITY_DESCR_PROPERTY,
                        sdBuffer, sdBuffer.Length, out var sdWritten, DACL_SECURITY_INFORMATION);

                    // Zero bytes written means there is no descriptor to parse, so this is treated
                    // the same as a failed read.
                    if (sdRes != 0 || sdWritten == 0)
                    {
                        return new CertAccessCheckResult.CannotReadSecurityDescriptor();
                    }

                }
                else
                {
                    // CAPI: request SD into sdBuffer via CryptGetProvParam
                    uint cbSD = 0;
                    // A failed probe or a zero size both count as unreadable, so an empty buffer
                    // never reaches the parser.
                    if (!CryptGetProvParam(handle, PP_KEYSET_SEC_DESCR, null, ref cbSD, DACL_SECURITY_INFORMATION) || cbSD == 0)
                    {
                        return new CertAccessCheckResult.CannotReadSecurityDescriptor();
                    }

                    sdBuffer = new byte[cbSD];
                    if (!CryptGetProvParam(handle, PP_KEYSET_SEC_DESCR, sdBuffer, ref cbSD, DACL_SECURITY_INFORMATION))
                    {
                        return new CertAccessCheckResult.CannotReadSecurityDescriptor();
                    }
                }

                // Parse the raw SD bytes using CommonSecurityDescriptor.
                CommonSecurityDescriptor csd = new CommonSecurityDescriptor(
                    false, false, sdBuffer, 0);

                // With no DACL there are no ACEs to evaluate, and this path reports it as an
                // unreadable descriptor, not as granted.
                if (csd.DiscretionaryAcl == null)
                {
                    // Null DACL means everyone/anonymous access — unusual but treat as no access here.
                    return new CertAccessCheckResult.CannotReadSecurityDescriptor();
                }

                // The loop stops at the first ACE for this exact SID that carries any read bit, so
                // ACE order decides the result. ACEs granted to groups the account belongs to are
                // never matched, because only the resolved SID is compared.
                foreach (CommonAce ace in csd.DiscretionaryAcl)
                {
                    if (ace.SecurityIdentifier != sid)
                    {
                        continue;
                    }
                    // Deny
                    if (ace.AceType == AceType.AccessDenied
                        && (ace.AccessMask & READ_ACCESS_MASK) != 0)
                    {
                        return new CertAccessCheckResult.AccessNotGranted();
                    }

                    // Allow
                    if (ace.AceType == AceType.AccessAllowed
                        && (ace.AccessMask & READ_ACCESS_MASK) != 0)
                    {
                        return new CertAccessCheckResult.Ok();
                    }
                }
                // We searched the whole DACL for an Allow ACE containing read mask 
                // and didn't find it → access not granted.
                return new CertAccessCheckResult.AccessNotGranted();
            }
            finally
            {
                // Properly close the provider
                if (callerFree)
                {
                    // The handle is freed only when callerFree is true. If it is false, the handle
                    // belongs to the certificate context and must not be released here. The
                    // release call must match the handle kind.
                    if (keySpec == CERT_NCRYPT_KEY_SPEC)
                    {
                        NCryptFreeObject(handle);
                    }
                    else
                    {
                        CryptReleaseContext(handle, 0);
                    }
                }
            }
        }
        }
        catch (Exception ex)
        {
            // Every exception becomes a result value, including failure to translate the account
            // name, so this method does not throw to the caller.
            return new CertAccessCheckResult.UnexpectedError(ex);
        }
    }

    // -------------------------------------------------------------------------
    // Public API
    // -------------------------------------------------------------------------

    /// <summary>
    /// Grants read (or full-control) access on the certificate's private key
    /// to the supplied Windows account.
    /// find cert in LocalMachine\My
    /// </summary>
    /// <param name="thumbprint">Certificate thumbprint (hex, case-insensitive, spaces allowed).</param>
    /// <param name="accountName">
    /// Account name or SID string in the format "DOMAIN\\User" or "S-1-5-...".
    /// </param>
    /// <param name="permission">
    /// <see cref="PrivateKeyAccessPermission.Read"/> (default) or
    /// <see cref="PrivateKeyAccessPermission.FullControl"/>.
    /// </param>
    /// <param name="silent">No UI prompts.</param>
    public static void GrantPrivateKeyAccess(
        string thumbprint,
        string accountName,
        PrivateKeyAccessPermission permission = PrivateKeyAccessPermission.Read,
        bool silent = true)
    {
        // 1. Find certificate – search in LocalMachine\My only.
        if (!TryFindCertificateInLocalMachineMy(thumbprint, out var cert))
        {
            // Unlike CheckPrivateKeyAccess, the grant path reports every failure by throwing.
            throw new InvalidOperationException(
                $"Certificate {thumbprint} not found in LocalMachine\\My.");
        }

        using (cert)
        {
            if (!cert.HasPrivateKey)
            {
                throw new InvalidOperationException(
                    $"Certificate {thumbprint} has no private key.");
            }

            var sid = ResolveSid(accountName);

            // 2. Open key handle and set SD.
            IntPtr handle = IntPtr.Zero;
            uint cspFlags = CRYPT_ACQUIRE_ALLOW_NCRYPT_KEY_FLAG;
            // The flag value here is the same 0x40 as CRYPT_ACQUIRE_SILENT_FLAG.
            if (silent)
                cspFlags |= CRYPT_SILENT;

            if (!CryptAcquireCertificatePrivateKey(
                    cert.Handle,
                    cspFlags,
                    IntPtr.Zero,
                    out handle,
                    out uint keySpec,
                    out bool callerFree))
            {
                // GetLastWin32Error is valid here because the import sets SetLastError = true, and
                // nothing else calls into Win32 before it.
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(),
                    $"CryptAcquireCertificatePrivateKey failed.");
            }

            try
            {
                if (keySpec == CERT_NCRYPT_KEY_SPEC)
                {
                    SetDaclOnCngKey(handle, sid, permission, silent);
                    // The return skips the CAPI path. The finally block still frees the handle.
                    return;
                }

                SetDaclOnCspContainer(handle, sid, permission);
            }
            finally
            {
                // The handle is freed only when the caller owns it. The handle kind, CNG key or
                // CAPI provider, picks the release call.
                if (callerFree)
                {

                    if (keySpec == CERT_NCRYPT_KEY_SPEC)
                    {
                        NCryptFreeObject(handle);
                    }
                    else
                    {
                        CryptReleaseContext(handle, 0);
                    }
                }
            }
        }
    }

    // -------------------------------------------------------------------------
    // CNG path
    // -------------------------------------------------------------------------

    /// <summary>
    /// Reads the current DACL from the CNG key and adds an ACCESS_ALLOWED ACE
    /// for the target SID. Existing ACEs of other SIDs are preserved.
    /// SD is written through NCrypts  <c>NCryptSetProperty</c> API
    /// <para>
    /// CNG keys in KSP (software or hardware) have a security descriptor.
    /// We read the existing DACL via NCryptGetProperty,
    /// add an ACCESS_ALLOWED ACE for the target SID, and write it back.
    /// </para>
    /// </summary>
    private static void SetDaclOnCngKey(
        IntPtr hNcryptKey,
        SecurityIdentifier sid,
        PrivateKeyAccessPermission permission,
        bool silent)
    {
        // get SD size
        int struSize;

        // The same DACL_SECURITY_INFORMATION value is passed to both the get and the set calls, so
        // only the DACL part of the descriptor is read and written back.
        int dwSecurityInfo = DACL_SECURITY_INFORMATION;
        int res = NCryptGetProperty(hNcryptKey, NCRYPT_SECURITY_DESCR_PROPERTY,
            null, 0, out struSize, dwSecurityInfo);
        if (res != 0)
            throw new System.ComponentModel.Win32Exception(res,
                $"NCryptGetProperty (size) failed.");


        //request data
        byte[] sdBuffer = new byte[struSize];
        int res2 = NCryptGetProperty(hNcryptKey, NCRYPT_SECURITY_DESCR_PROPERTY,
            sdBuffer, sdBuffer.Length, out var dwWritten, dwSecurityInfo);
        if (res2 != 0)
            throw new System.ComponentModel.Win32Exception(res2,
                $"NCryptGetProperty failed.");

        byte[] sdBufferNew = AddOrReplaceAllowAce(sdBuffer, sid, permission);

        // write the SD
        int setFlags = NCRYPT_PERSIST_FLAG | dwSecurityInfo;
        if (silent) setFlags |= NCRYPT_SILENT_FLAG;

        int resultSet = NCryptSetProperty(hNcryptKey, NCRYPT_SECURITY_DESCR_PROPERTY,
            sdBufferNew, sdBufferNew.Length, setFlags);

        if (resultSet != 0)
            throw new System.ComponentModel.Win32Exception(resultSet, $"NCryptSetProperty failed.");
    }

    // -------------------------------------------------------------------------
    // CSP path
    // -------------------------------------------------------------------------

    /// <summary>
    /// Sets the CSP key-container security descriptor to include the given SID with the requested access.
    /// </summary>
    /// <param name="hProv">CryptoAPI provider handle from the certificate.</param>
    /// <param name="sid">Security identifier to authorize.</param>
    /// <param name="permission">Whether to grant read-only or full control.</param>
    private static void SetDaclOnCspContainer(
        IntPtr hProv,
        SecurityIdentifier sid,
        PrivateKeyAccessPermission permission)
    {
        //1. get size of security descriptor needed to store
        uint sdSize = 0;
        if (!CryptGetProvParam(hProv, PP_KEYSET_SEC_DESCR, null, ref sdSize, DACL_SECURITY_INFORMATION))
        {
            // The size probe may fail with ERROR_MORE_DATA (234) and still report the needed size
            // in sdSize. Only other errors stop here.
            int headerErr = Marshal.GetLastWin32Error();
            // ERROR_MORE_DATA is expected from the size probe.
            if (headerErr != 234 /* ERROR_MORE_DATA */)
            {
                throw new System.ComponentModel.Win32Exception(headerErr,
                    BuildCspAclOperationFailureMessage("CryptGetProvParam(size probe)", headerErr));
            }
        }
        //2. return security descriptor
        byte[] sd = new byte[(int)sdSize];
        if (!CryptGetProvParam(hProv, PP_KEYSET_SEC_DESCR, sd, ref sdSize, DACL_SECURITY_INFORMATION))
        {
            int err = Marshal.GetLastWin32Error();
            throw new System.ComponentModel.Win32Exception(err,
                BuildCspAclOperationFailureMessage("CryptGetProvParam", err));
        }

        // 3. add rule (DACL) for SID
        byte[] sdNew = AddOrReplaceAllowAce(sd, sid, permission);

        // 4.Set security 
        if (!CryptSetProvParam(hProv, PP_KEYSET_SEC_DESCR, sdNew, DACL_SECURITY_INFORMATION))
        {
            int err = Marshal.GetLastWin32Error();
            throw new System.ComponentModel.Win32Exception(err,
                BuildCspAclOperationFailureMessage("CryptSetProvParam", err));
        }
    }

    private static string BuildCspAclOperationFailureMessage(string op, int errorCode)
    {
        // The error is cast to uint so that codes with the high bit set, such as 0x80090016, can
        // match the hex case labels. As an int they would be negative.
        uint unsigned = unchecked((uint)errorCode);

        var lines = new List<string>(2);
        lines.Add($"{op} failed while updating CSP private key ACL.");
        // TrimEnd removes the trailing period from the system message so the joined lines read
        // evenly.
        lines.Add(new Win32Exception(errorCode).Message.TrimEnd('.'));

        switch (unsigned)
        {
            case 0x00000005: // ERROR_ACCESS_DENIED
                lines.Add("Access denied while modifying key-container ACL. This usually means the process is not elevated or provider/policy restrictions block ACL updates.");
                break;
            case 0x00000057: // ERROR_INVALID_PARAMETER
                lines.Add("Invalid parameter. The CSP provider might not support PP_KEYSET_SEC_DESCR for this key container or the security descriptor format is rejected.");
                break;
            case 0x8009000D:
                lines.Add("The supplied security descriptor data is invalid for this provider (NTE_BAD_DATA).");
                break;
            case 0x80090016: // NTE_BAD_KEYSET
                lines.Add("The key container cannot be found or opened (NTE_BAD_KEYSET).");
                break;
            case 0x80090010: // NTE_PERM
                lines.Add("The key provider denied permission change (NTE_PERM).");
                break;
        }

        return string.Join("\n", lines);
    }

    /// <summary>
    /// Removes any existing ACEs for the given SID and adds an ACCESS_ALLOWED_ACE
    /// with the access mask for the requested permission.
    /// Uses the BCL's <c>CommonSecurityDescriptor</c> API.
    /// </summary>
    private static byte[] AddOrReplaceAllowAce(byte[] currentSd, SecurityIdentifier sid,
        PrivateKeyAccessPermission permission)
    {
        // Both false flags mean the descriptor is parsed as a non-container, non-directory object,
        // so no inheritance is expected on key ACEs.
        var sd = new CommonSecurityDescriptor(false, false, currentSd, 0);

        // Determine the access mask.
        int accessMask = permission == PrivateKeyAccessPermission.FullControl
            ? unchecked(0x10000000) // GENERIC_ALL
            : unchecked((int)0x80000000); // GENERIC_READ

        // Replace existing ACEs for the SID with a single allow ACE.
        sd.DiscretionaryAcl.Purge(sid);
        sd.DiscretionaryAcl.AddAccess(
            AccessControlType.Allow,
            sid,
            accessMask,
            InheritanceFlags.None,
            PropagationFlags.None);

        // Serialize
        byte[] result = new byte[sd.BinaryLength];
        sd.GetBinaryForm(result, 0);
        return result;
    }
    // -------------------------------------------------------------------------
    // Helpers
    // -------------------------------------------------------------------------

    private static string? TryGetUniqueName(CngKey key)
    {
        try
        {
            return key.UniqueName;
        }
        catch
        {
            return null;
        }
    }

    private static void SetCngKeyPermission(
    string? keyName, string? uniqueName, string? providerName,
    SecurityIdentifier sid,
    PrivateKeyAccessPermission permission,
    bool silent)
    {
        // A key with neither a name nor a unique name cannot be reopened through the provider, so
        // there is nothing to set a DACL on.
        if (string.IsNullOrEmpty(keyName) && string.IsNullOrEmpty(uniqueName))
        {
            throw new InvalidOperationException(
                "CNG key is not persisted (no name). Ephemeral keys cannot be ACL'd.");
        }

        // Prefer UniqueName if present; keyName is also OK sometimes.
        string candidateName = uniqueName ?? keyName!;
        // A blank provider name falls back to the software KSP.
        string provider = string.IsNullOrWhiteSpace(providerName)
            ? "Microsoft Software Key Storage Provider"
            : providerName!;

        // Try machine store first; if it fails, try user store.
        if (!TryOpenCngKey(provider, candidateName, machineScope: true, silent, out var hProvider, out var hKey) &&
            !TryOpenCngKey(provider, candidateName, machineScope: false, silent, out hProvider, out hKey))
        {
            // NTE_BAD_KEYSET (0x80090016) is reported when neither scope could open the key.
            throw new Win32Exception(unchecked((int)0x80090016), // NTE_BAD_KEYSET
                $"Failed to open CNG key '{candidateName}' in provider '{provider}'.");
        }

        try
        {
            // Provider must support SD operations
            if (!CngSupportsDacl(hKey))
                throw new NotSupportedException($"Provider '{provider}' does not support setting DACL on key '{candidateName}'.");

            // Get current SD size
            int size;
            int err = NCryptGetProperty(hKey, NCRYPT_SECURITY_DESCR_PROPERTY, null, 0, out size, dwFlags: DACL_SECURITY_INFORMATION);
            if (err != 0) throw new Win32Exception(err, "Failed to get SD size from CNG key.");

            byte[] sdCurr = new byte[size];
            err = NCryptGetProperty(hKey, NCRYPT_SECURITY_DESCR_PROPERTY, sdCurr, sdCurr.Length, out _, DACL_SECURITY_INFORMATION);
            if (err != 0) throw new Win32Exception(err, "Failed to get SD from CNG key.");

            // Modify
            byte[] sdNew = AddOrReplaceAllowAce(sdCurr, sid, permission);

            // Set back with persist flag
            int flags = NCRYPT_PERSIST_FLAG | DACL_SECURITY_INFORMATION; // DACL only
            

            err = NCryptSetProperty(hKey, NCRYPT_SECURITY_DESCR_PROPERTY, sdNew, sdNew.Length, flags);
            if (err != 0) throw new Win32Exception(err, "Failed to set SD on CNG key.");
        }
        finally
        {
            // The key is freed before the provider that opened it. Each handle is freed only if it
            // was set.
            if (hKey != IntPtr.Zero) NCryptFreeObject(hKey);
            if (hProvider != IntPtr.Zero) NCryptFreeObject(hProvider);
        }
    }

    private static bool TryOpenCngKey(
    string providerName,
    string keyNameOrUnique,
    bool machineScope,
    bool silent,
    out IntPtr hProvider,
    out IntPtr hKey)
    {
        hProvider = IntPtr.Zero;
        hKey = IntPtr.Zero;

        int flags = 0;

        int err = NCryptOpenStorageProvider(out hProvider, providerName, dwFlags: 0);
        if (err != 0) return false;

        // Scope and silence are only applied when the key is opened. The provider itself is opened
        // with no flags.
        flags = (machineScope ? NCRYPT_MACHINE_KEY_FLAG : 0) | (silent ? NCRYPT_SILENT_FLAG : 0);

        err = NCryptOpenKey(hProvider, out hKey, keyNameOrUnique, dwLegacyKeySpec: 0, dwFlags: flags);
        if (err != 0)
        {
            // On failure the provider is freed and the handle is zeroed here, because callers free
            // handles only after a successful open.
            if (hProvider != IntPtr.Zero) { NCryptFreeObject(hProvider); hProvider = IntPtr.Zero; }
            return false;
        }
        return true;
    }

    private static bool CngSupportsDacl(IntPtr hKey)
    {
        int size;
        int err = NCryptGetProperty(hKey, NCRYPT_SECURITY_DESCR_SUPPORT_PROPERTY, null, 0, out size, 0);
        if (err != 0) return false;
        // Fewer than 4 bytes cannot hold the 32-bit SECURITY_INFORMATION mask read below.
        if (size < 4) return false;

        byte[] buf = new byte[size];
        err = NCryptGetProperty(hKey, NCRYPT_SECURITY_DESCR_SUPPORT_PROPERTY, buf, buf.Length, out _, 0);
        if (err != 0) return false;

        // The property is a bit mask of the descriptor parts the provider can set. The DACL bit
        // (0x4) must be present.
        int mask = BitConverter.ToInt32(buf, 0);
        return (mask & DACL_SECURITY_INFORMATION) != 0;
    }
    /// <summary>
    /// For CSP (legacy CryptoAPI) keys: acquires a context to the key container
    /// and calls CryptSetProvParam(PP_KEYSET_SEC_DESCR) with the new SD.
    /// </summary>
    private static void SetCspKeyPermission(
        RSACryptoServiceProvider rsa,
        SecurityIdentifier sid,
        PrivateKeyAccessPermission permission,
        bool silent)
    {
        IntPtr hProv = IntPtr.Zero;
        var info = rsa.CspKeyContainerInfo;
        // A container name is needed to reopen the same container through CryptAcquireContext.
        if (string.IsNullOrEmpty(info.KeyContainerName))
        {
            throw new InvalidOperationException("CSP key is not persisted (no container).");
        }
        // Acquire a provider context to the same container that holds our key.
        uint provFlags = 0;
        // The machine keyset flag follows where the key actually lives. Without it, CAPI would
        // look in the user store.
        if (info.MachineKeyStore) provFlags |= CRYPT_MACHINE_KEYSET;
        if (silent) provFlags |= CRYPT_SILENT;

        if (!CryptAcquireContext(out hProv,
            info.KeyContainerName,
            info.ProviderName,
            (uint)info.ProviderType,
            provFlags))
        {
            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(),
                $"Failed to acquire CSP context.");
        }

        try
        {
            // Get the current security descriptor size.
            uint sdSize = 0;
            if (!CryptGetProvParam(hProv, PP_KEYSET_SEC_DESCR, null, ref sdSize, DACL_SECURITY_INFORMATION))
            {
                int headerErr = Marshal.GetLastWin32Error();
                // ERROR_MORE_DATA (234) from the size probe still leaves the needed size in
                // sdSize.
                if (headerErr != 234 /* ERROR_MORE_DATA */)
                {
                    throw new System.ComponentModel.Win32Exception(headerErr,
                        $"Failed to read CSP SD size.");
                }
            }

            byte[] sdBuffer = new byte[(int)sdSize];
            if (!CryptGetProvParam(hProv, PP_KEYSET_SEC_DESCR, sdBuffer, ref sdSize, DACL_SECURITY_INFORMATION))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(),
                    $"Failed to read CSP SD.");
            }
            
            // Modify ACL
            var newSD = AddOrReplaceAllowAce(sdBuffer, sid, permission);

            if (!CryptSetProvParam(hProv, PP_KEYSET_SEC_DESCR, newSD, DACL_SECURITY_INFORMATION))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(),
                    $"Failed to write CSP SD."); 
            }
        }
        finally
        {
            if (hProv != IntPtr.Zero)
                CryptReleaseContext(hProv, 0);
        }
    }

    private static SecurityIdentifier ResolveSid(string accountNameOrSid)
    {
        // Input that starts with "S-1-" is parsed as a SID string and is never looked up as an
        // account name. Any other input must translate through NTAccount, which throws if it
        // cannot.
        if (accountNameOrSid?.StartsWith("S-1-", StringComparison.OrdinalIgnoreCase) == true)
            return new SecurityIdentifier(accountNameOrSid);

        var nt = new NTAccount(accountNameOrSid);
        return (SecurityIdentifier)nt.Translate(typeof(SecurityIdentifier));
    }

    private static bool TryFindCertificateInLocalMachineMy(
        string thumbprint,
        out X509Certificate2? cert)
    {
        cert = null;

        // Only letters and digits are kept, and then the value is upper-cased. For example, "ab
        // 12:cd" becomes "AB12CD", so spaces, colons and case do not affect the match.
        string normalizedThumbprint = new string(thumbprint
            .Where(char.IsLetterOrDigit)
            .ToArray())
            .ToUpperInvariant();

        using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.OpenExistingOnly);

        try
        {
            // The first matching certificate is returned. If a thumbprint appears more than once,
            // the later entries are ignored.
            foreach (var item in store.Certificates)
            {
                string? currentThumbprint = item.Thumbprint;
                string normalizedCurrent = new string((currentThumbprint ?? string.Empty)
                    .Where(char.IsLetterOrDigit)
                    .ToArray())
                    .ToUpperInvariant();

                if (string.Equals(normalizedCurrent, normalizedThumbprint, StringComparison.Ordinal))
                {
                    // A new instance is returned. Callers own it and dispose it with using.
                    cert = new X509Certificate2(item);
                    return true;
                }
            }

            return false;
        }
        finally
        {
            store.Close();
        }
    }
}
