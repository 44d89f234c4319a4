/*
 * Keeps file manager location elements in the global configuration. Save passes the elements as an
 * array and completes at once. Restore returns the stored elements, or an empty array when none
 * are stored, so callers never receive null. Both methods ignore their cancellation tokens.
 */
#nullable disable annotations
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

using Morph.DataDrivers.FileManager;

#region ConfigurationRepository
public sealed class ConfigurationRepository : LocationRepository
{
 #region Constructor
 public ConfigurationRepository() { }
 #endregion Constructor

 #region LocationRepository Members
 public override Task Save(IEnumerable<XElement> b, CancellationToken d)
 {
  Morph.Global.Configuration.FileManagerConfiguration.SetFileManager(b.ToArray());
  return Task.CompletedTask;
 }

 public override Task<XElement[]> Restore(CancellationToken b)
 {
  return(Task.FromResult(Morph.Global.Configuration.FileManagerConfiguration.GetFileManager() ?? Array.Empty<XElement>()));
 }
 #endregion LocationRepository Members
}
#endregion ConfigurationRepository
