/*
 * Moves files inside an agent file system while handling collisions. AtomicMove replaces a
 * destination only if it still matches an expected last-write time and size, parking the old file
 * under a .rollback name so it can be restored on failure. MoveRenameOnCollision instead picks a
 * free name by appending a numeric suffix and retrying on IO errors.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Morph.AgentContracts.Faults;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Exceptions;
using Morph.Server.BusinessLogic.Services.ComputingAgents;

namespace Morph.Server.BusinessLogic.ComputingAgents;

public static class AgentFileHelper
{
    /// <summary>
    /// Returns whether the destination existed beforehand. Either etag value may be null to skip
    /// that check, and the size check is also skipped when the file reports no length.
    /// </summary>
    public static async ValueTask<bool> AtomicMove(IAgentFileSystem fileSystem, string sourceFile, string destFile,
        long? etagLastUpdatedUnixTime, long? etagSize)
    {
        string rollbackDestFile = string.Empty;

        var destFileExists = await fileSystem.FileExistsAsync(destFile);

        try
        {
            if (destFileExists)
            {
                if (await fileSystem.IsFileLockedAsync(destFile))
                    throw new FileExistsException("File is locked");
                
                    
                // The original is renamed before the checks so that it is out of the way and
                // recoverable; any exception after this point moves it back to destFile and
                // rethrows.
                var rollbackFileName = destFile+".rollback";
                await fileSystem.FileMoveAsync(destFile, rollbackFileName);
                rollbackDestFile = rollbackFileName;
            }

            var info = string.IsNullOrWhiteSpace(rollbackDestFile)
                ? await fileSystem.GetFileInfoAsync(destFile)
                : await fileSystem.GetFileInfoAsync(rollbackDestFile);
            
            if (info.Exists)
            {
                if (etagLastUpdatedUnixTime != null)
                {
                    // Compared as Unix milliseconds. Example: an etag of 1700 against a file last
                    // written at 1800 throws FileModifiedException, and the parked original is
                    // moved back.
                    var modifiedUnixTime = DateTimeUtil.ToUnixTimestampMilliseconds(info.LastWriteTimeUtc);
                    if (modifiedUnixTime != etagLastUpdatedUnixTime.Value)
                        //rollback (cancel) operation if modified
                        throw new FileModifiedException("File was changed by another process");
                }

                if (etagSize != null)
                {
                    if (info.Length != null &&  etagSize.Value != info.Length.Value)
                        //rollback (cancel) operation if modified
                        throw new FileModifiedException("File was changed by another process");
                }
            }

            //now move source to destination
            await fileSystem.FileMoveAsync(sourceFile, 
                destFile);
            
            if (!string.IsNullOrWhiteSpace(rollbackDestFile))
            {
                await fileSystem.FileDeleteAsync(rollbackDestFile);
            }

            rollbackDestFile = string.Empty;
        }
        catch (Exception)
        {
            if (string.IsNullOrWhiteSpace(rollbackDestFile)) //nothing to fallback
                throw;
            
            //try to move the rollback file back to original - this might fail as well
            try
            {
                await fileSystem.FileMoveAsync(rollbackDestFile, destFile);
            }
            catch (Exception)
            {
            }
            throw;
        }
        return destFileExists;
    }
    
    /// <summary>
    /// Makes up to 100 attempts, and every suggested name is derived from the original desired
    /// name, not from the previous attempt. Example: if report.csv exists, the first pass tries
    /// report_0 with the extension re-appended. After an IOException the next pass retries that
    /// name, or moves on to report_1 if it now exists. Non-IO exceptions propagate.
    /// </summary>
    public static async ValueTask<string> MoveRenameOnCollision(IAgentFileSystem fileSystem, string sourceFile, string desiredDestFile)
    {
        var resultingPath = desiredDestFile;
        var i = 0;
        while (i < 100)
        {
            try
            {
                if (i != 0)
                    await Task.Yield();

                //check for conflicts explicitly
                if (await fileSystem.FileExistsAsync(resultingPath))
                {
                    resultingPath = SuggestNextFileName(desiredDestFile, i);
                    await Task.Yield();
                }

                await fileSystem.FileMoveAsync(sourceFile, resultingPath);
                return resultingPath;
            }
            catch (IOException)
            {
                resultingPath = SuggestNextFileName(desiredDestFile, i);
            }

            i++;
        }

        throw new FileExistsException("Could not move file due to multiple collisions");
    }

    /// <summary>
    /// Puts _{i} between the base name and the extension, in the same parent folder; for example,
    /// report.csv with i = 3 gives report_3 plus the extension.
    /// </summary>
    private static string SuggestNextFileName(string desiredDestFile, int i)
    {
        var ext               = NixBasedPathUtil.GetFileExtension(desiredDestFile);
        var resultingPath = Path.Combine(NixBasedPathUtil.GetParentFolderPath(desiredDestFile),
            NixBasedPathUtil.GetFileNameWithoutExtension(desiredDestFile)
          + $"_{i}" + ext);
        return resultingPath;
    }
}
