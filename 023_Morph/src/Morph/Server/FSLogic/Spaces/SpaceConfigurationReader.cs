/*
 * Reads a space's configuration asynchronously by handing this reader and the space name to a Ply
 * task whose first step is SpaceConfigLoader.ValidateSpaceNameStep. The reader holds the
 * collaborators that the loader steps can reach through the reference they receive: the signature
 * calculator, storage configuration, config conversion, access config reader and cryptor.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using App.Connectors;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Converters;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Spaces
{
  ///<summary>
  ///  Space配置文件读取器
  ///</summary>
  public class SpaceConfigurationReader:ISpaceConfigurationReader
  {
    internal ISpaceXmlSignatureCalculator spaceXmlSignatureCalculator;
    internal SpaceStorageConfiguration spaceStorageConfiguration;
    internal ISpaceConfigConversion spaceConfigConversion;
    internal IServerSpaceAccessConfigReader spaceAccessConfigReader;
    internal ICryptor cryptor;
    internal static Helper.Salt salt1;
    internal static int HashRetryCount;

    public SpaceConfigurationReader(
      ISpaceXmlSignatureCalculator spaceXmlSignatureCalculator,
      SpaceStorageConfiguration spaceStorageConfiguration,
      ISpaceConfigConversion spaceConfigConversion,
      IServerSpaceAccessConfigReader spaceAccessConfigReader,
      ICryptor cryptor)
    {
      this.spaceXmlSignatureCalculator = spaceXmlSignatureCalculator;
      this.spaceStorageConfiguration = spaceStorageConfiguration;
      this.spaceConfigConversion = spaceConfigConversion;
      this.spaceAccessConfigReader = spaceAccessConfigReader;
      this.cryptor = cryptor;
    }

    ///<summary>
    ///  读取 Space配置文件
    ///</summary>
    ///<param name="spaceName">Space名称</param>
    public Task<FSharpOption<IServerSpace>> ReadAsync(string spaceName)
    {
      // No loading happens here; runAsTask drives the step chain, and the Task completes with an
      // F# option of the loaded space.
      return
      Ply.TplPrimitives.runAsTask<FSharpOption<IServerSpace>>(
        new SpaceConfigLoader.ValidateSpaceNameStep(this, spaceName)
      )
      ;
    }

    Task<FSharpOption<IServerSpace>> ISpaceConfigurationReader.ReadAsync(string spaceName)
    {
      SpaceConfigurationReader _ = this;
      // The explicit interface member forwards to the public ReadAsync, so callers through the
      // interface and direct callers take the same path.
      return _.ReadAsync(spaceName);
    }
  }
}
