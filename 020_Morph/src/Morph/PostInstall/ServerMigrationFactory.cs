/*
 * ServerMigrationFactory hands its constructor arguments unchanged to MigrationFactoryBase and
 * overrides only the error hook, turning a failed settings conversion into an exception with a
 * formatted message.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic;
using System;

namespace Morph.PostInstall
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class ServerMigrationFactory : MigrationFactoryBase
  {
    public ServerMigrationFactory(string rootName, string configFolderPath, int activeVersion, System.Collections.Generic.IEnumerable<MigrationStrategyBase> strategies)
      : base(rootName, configFolderPath, activeVersion, strategies)
    {
    }

    public override void HandleError(System.Xml.Linq.XElement rootXml, Exception ex, int ver, int activeVersion)
    {
       // Formats the message and then throws rather than returning; for example, ver 3,
       // activeVersion 5 and message "bad node" fail with "Unable to convert settings.xml version
       // 3 into 5: bad node".
       PrintfModule.PrintFormatToStringThenFail(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>>, Unit, string, Unit>("Unable to convert settings.xml version %d into %d: %s")).Invoke(ver).Invoke(activeVersion).Invoke(ex.Message);
    }
  }
}
