/*
 * Choices for a shared-memory recall when the requested key is absent.
 */
namespace Morph.Server.Dto.SharedMemory;

public enum SharedMemoryRecallKeyNotFoundOptionDto
{
    Fail = 0,
    ReturnError = 1
}
