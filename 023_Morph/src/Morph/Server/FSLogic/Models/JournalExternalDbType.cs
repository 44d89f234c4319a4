/*
 * Lists three external journal databases numbered from 1; the value 0 is no member.
 */
using System;

namespace Morph.Server.FSLogic.Models
{
    [Serializable]
    public enum JournalExternalDbType
    {
          PostgreSQL = 1
        , SqlServer  = 2
        , SQLite     = 3
    }
}
