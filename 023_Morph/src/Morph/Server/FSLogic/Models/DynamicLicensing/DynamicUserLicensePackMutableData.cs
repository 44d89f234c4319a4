/*
 * Serializable concurrent map of license pack items by string key, which only this assembly can
 * replace.
 */
using System;
using System.Collections.Concurrent;

namespace Morph.Server.FSLogic.Models.DynamicLicensing
{
    [Serializable]
    public class DynamicUserLicensePackMutableData
    {
        public ConcurrentDictionary<string, LicensePackItem> Packs { get; internal set; }

    }
}
