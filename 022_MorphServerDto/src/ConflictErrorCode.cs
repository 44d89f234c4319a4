/*
 * Holds the string codes for conflict errors: duplicate idempotency key, existing target file,
 * changed source file.
 */
namespace Morph.Server.Dto;

public static class ConflictErrorCode
{
	public static readonly string DuplicateIdempotencyKey = "DuplicateIdempotencyKey";
	public static readonly string TargetFileExists = "TargetFileExists";
	public static readonly string SourceFileChanged = "SourceFileChanged";
}
