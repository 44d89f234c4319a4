/*
 * Serializable delegate signature for space job log events: a sender plus SpaceJobLogEventArgs.
 */
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.FSLogic.Spaces
{
    [Serializable]
    public delegate void SpaceJobLogEventHandler(
      object sender,
      SpaceJobLogEventArgs e);
}
