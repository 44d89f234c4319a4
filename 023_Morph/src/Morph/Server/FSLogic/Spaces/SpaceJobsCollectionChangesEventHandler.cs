/*
 * Declares event payloads and handler delegates for space changes: one pairs a space with the
 * collection-change details of its jobs, the other pairs an updated space with its earlier state.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using System;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
namespace Morph.Server.FSLogic.Spaces
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class SpaceJobsCollectionChanges
  {
    internal IServerSpace space;
    internal NotifyCollectionChangedEventArgs changes;
  }
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public delegate void SpaceJobsCollectionChangesEventHandler(object sender, SpaceJobsCollectionChanges e);
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class SpaceUpdatedEventArgs
  {
    internal IServerSpace updatedSpace;
    /// <summary>
    /// The old setting and security are kept beside the updated space so that handlers can compare
    /// the state before and after the change.
    /// </summary>
    internal ServerSpaceSetting oldSpaceSetting;
    internal ServerSpaceSecurity oldSpaceSecurity;
  }
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public delegate void SpaceUpdatedEventHandler(object sender, SpaceUpdatedEventArgs e);
}
