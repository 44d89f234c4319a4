using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;
using System.Data.SQLite;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// Swaps a space's connector repository for a new file.
/// </summary>
public interface IRepositoryHotSwapService
{
    Task ReplaceRepositoryWithTempFile(IServerSpace serverSpace, string tempSourceFile, string destinationFile, CancellationToken token);
}
