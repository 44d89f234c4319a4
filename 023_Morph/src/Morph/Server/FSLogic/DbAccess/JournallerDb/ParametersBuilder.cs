/*
 * Adds numbered parameters to one IDbCommand, naming each as the placeholder followed by a running
 * count, so the order of Add calls decides which SQL placeholder each value fills. Typed helpers
 * pick the DbType, and optional helpers write DBNull for None. Most parameters get a fixed size of
 * 2^30 − 1, while AddBigText sizes to its string and addParameterWithSize replaces the size
 * afterwards. The counter is never reset, so each command needs its own builder.
 */
using System;
using System.Data;
using System.Data.Common;
using Dapper;
using Microsoft.FSharp.Control;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;
using Morph.Server.FSLogic.DbAccess.JournallerDb;
using Morph.Server.FSLogic.DbAccess.ConfigurationsDb;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Database;
using System.Reflection.Emit;
using Morph.DataDrivers;
using Microsoft.FSharp.Reflection;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb
{
    public class ParametersBuilder
    {
        public ParametersBuilder(IDbCommand command, string placeholder)
        {
            this.command = command;
            this.placeholder = placeholder;
            // Starting at 0 means the first added value becomes placeholder + "1"; with
            // placeholder "@p", the third is "@p3".
            counter = 0;
        }
        IDbCommand command;
        string placeholder;
        int counter;

        /// <summary>
        /// Every added value takes the next counter value, so calls must follow the exact column
        /// order of the generated SQL; the names start at 1, as the dialects number their
        /// placeholders.
        /// </summary>
        void addParameter(object value, DbType dbType)
        {
            var parameter = command.CreateParameter();
            counter++;
            parameter.ParameterName = placeholder + counter;
            parameter.DbType = dbType;
            parameter.Value = value;
            parameter.Size = 1073741823;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Adding parameters that can be applied as in prepared statements
        /// </summary>
        public void AddInt(int value) => addParameter(value, DbType.Int32);

        public void AddLong(long value) => addParameter(value, DbType.Int64);

        public void AddBinary(byte[] value) => addParameter(value, DbType.Binary);

        public void AddDateTime(System.DateTime value) => addParameter(value, DbType.DateTime);

        public void AddDateTimeOffset(System.DateTimeOffset value) => addParameter(value, DbType.DateTimeOffset);

        public void AddText(string value) => addParameter(value, DbType.String);

        /// <summary>
        /// Public overload that takes the type first; it only swaps the arguments for the private
        /// method.
        /// </summary>
        public void addParameter(DbType dbType, object value) => addParameter(value, dbType);

        public void addParameterWithSize(DbType dbType, object value, int size)
        {
            // The parameter just added is the last in the collection, so its size is replaced
            // after the fixed default was set.
            addParameter(value, dbType);
            ((IDbDataParameter)command.Parameters[command.Parameters.Count - 1]).Size = size;
        }

        /// <summary>
        /// None is written as NULL.
        /// </summary>
        public void AddOptionalStringParameter(FSharpOption<string> value) =>
            addParameter(value == null ? DBNull.Value : value.Value, DbType.String);

        /// <summary>
        /// An F# None is null at runtime, which is why a null check detects it here and in the
        /// other optional helpers.
        /// </summary>
        public void AddOptionalDateTimeParameter(FSharpOption<System.DateTime> value) =>
            addParameter(value == null ? DBNull.Value : value.Value, DbType.DateTime);

        public void AddOptionalIntParameter(FSharpOption<int> value) =>
            addParameter(value == null ? DBNull.Value : value.Value, DbType.Int32);

        public void AddOptionalInt64Parameter(FSharpOption<long> value) =>
            addParameter(value == null ? DBNull.Value : value.Value, DbType.Int64);

        public void AddBigText(string value)
        {
            var parameter = command.CreateParameter();
            counter++;
            parameter.ParameterName = placeholder + counter;
            parameter.DbType = DbType.String;
            parameter.Value = value;
            // value must not be null, since its length sets the size; an empty string gives size
            // 0.
            parameter.Size = value.Length;
            command.Parameters.Add(parameter);
        }
    }




}
