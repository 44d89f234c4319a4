namespace Morph.AgentContracts.Faults;

/// <summary>
/// Constants for specific fault type names that cannot use nameof().
/// Type strings remain in the transferable fault object, not in headers.
/// </summary>
public static class FaultTypeNames
{
    /// <summary>
    /// Literal strings that other code can match on; changing them affects whoever reads these
    /// names.
    /// </summary>
    public const string GenericFault = "GenericFault";
    public const string FileOperationFault = "FileOperationFault";
}

/// <summary>
/// Error codes for FileOperationFault.
/// </summary>

public static class FileOperationFaultCodes
{
    /// <summary>
    /// Most codes equal the exception type name, but FileAlreadyExists is the literal
    /// "FileExistsException" and DirectoryAlreadyExists and DiskFull are their own member names.
    /// </summary>
    public const string UnauthorizedAccess = nameof(UnauthorizedAccessException);
    public const string DirectoryNotFound = nameof(DirectoryNotFoundException);
    public const string DirectoryAlreadyExists = nameof(DirectoryAlreadyExists);
    public const string FileAlreadyExists = "FileExistsException";
    public const string FileNotFound = nameof(FileNotFoundException);
    public const string PathTooLong = nameof(PathTooLongException);
    public const string IOException = nameof(IOException);
    public const string DiskFull = nameof(DiskFull);
}

/// <summary>
/// Error codes for GenericFault.
/// </summary>

public static class GenericFaultCodes
{
    /// <summary>
    /// Each code equals its member name, so renaming a member changes the code value.
    /// </summary>
    public const string Generic = nameof(Generic);
    public const string OperationCancelled = nameof(OperationCancelled);
    public const string Timeout = nameof(Timeout);
    public const string AuthenticationFailed = nameof(AuthenticationFailed);
    public const string ProtocolError = nameof(ProtocolError);
}
