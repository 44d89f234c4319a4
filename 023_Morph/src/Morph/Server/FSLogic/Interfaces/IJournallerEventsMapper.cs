/*
 * Declares a mapper that turns one data reader row into an optional event of type T.
 */
using System.Data.Common;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.DbDefinitions;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces
{
    public interface IJournallerEventsMapper<T>
    {
        FSharpOption<T> CreateDbEvent(DbDataReader row);
    }
}
