/*
 * Registers Dapper mappings for the configuration row types, with DapperUtils.Setup running first.
 * Each of the three row types gets a DefaultColumnNameTypeHandlerAttributeBasedTypeMap. Type
 * handlers are added for GuidDbTypeHandler and for F# options of int and string, so query results
 * can fill those fields. SqlMapper registrations are process-wide, and the context constructor
 * calls this on every instance.
 */
using System.Data.Common;
using Morph.CSContracts.Database;
using Morph.CSUtils;
using Morph.CSUtils.Database.Dapper;
using Morph.CSUtils.Database.Dapper.TypeHandlers;
using Dapper;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    public static class RepositoryDapperSetup
    {
        public static void Initialize()
        {
            DapperUtils.Setup();

            SqlMapper.SetTypeMap(typeof(WebSpaceRow), new DefaultColumnNameTypeHandlerAttributeBasedTypeMap<WebSpaceRow>());
            SqlMapper.AddTypeHandler(new GuidDbTypeHandler());

            SqlMapper.SetTypeMap(typeof(WebTaskRow), new DefaultColumnNameTypeHandlerAttributeBasedTypeMap<WebTaskRow>());
            SqlMapper.AddTypeHandler(new GuidDbTypeHandler());
            SqlMapper.AddTypeHandler(typeof(FSharpOption<int>), new FSharpOptionOfAnyDbTypeHandler<int>(false));
            SqlMapper.AddTypeHandler(typeof(FSharpOption<string>), new FSharpOptionOfAnyDbTypeHandler<string>(true));

            SqlMapper.SetTypeMap(typeof(StorageVersionDbRow), new DefaultColumnNameTypeHandlerAttributeBasedTypeMap<StorageVersionDbRow>());
            SqlMapper.AddTypeHandler(new GuidDbTypeHandler());
        }
    }
}
