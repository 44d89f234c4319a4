/*
 * Serializable payload and delegate for reporting which property of a job in a space changed.
 */
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.FSLogic.Spaces
{
    [Serializable]
    public class SpaceJobPropertyChangedEventArgs
    {
        /// <summary>
        /// Internal fields: only this assembly can set or read them.
        /// </summary>
        internal IServerSpace space;
        internal string propertyName;
        internal ServerJob job;
    }

    [Serializable]
    public delegate void SpaceJobPropertyChangedEventHandler(
      object sender,
      SpaceJobPropertyChangedEventArgs e);
}
