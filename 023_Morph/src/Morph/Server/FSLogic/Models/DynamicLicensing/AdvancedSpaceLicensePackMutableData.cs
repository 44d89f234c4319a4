/*
 * Holds advanced space packs in a concurrent dictionary keyed by string, and pulls out either the
 * valid part or the wrong part of each pack, skipping packs where that part is absent.
 */
using Morph.Server.FSLogic.LicensingLogic;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Morph.Server.FSLogic.Models.DynamicLicensing
{
    [Serializable]
    public class AdvancedSpaceLicensePackMutableData
    {
        public ConcurrentDictionary<string, AdvancedSpacePack> Packs { get; internal set; }

        public ConsumerSpacesLicensePackItem[] GetValidPacks()
        {
            // A null option means the pack has no valid part. Results follow the dictionary's
            // enumeration order, which is unspecified, and Packs must be assigned before this is
            // called.
            return
                this
                .Packs
                .Select(pair => pair.Value)
                .Select(advp => advp.ValidPack)
                .Where(option => option != null)
                .Select(option => option.Value)
                .ToArray();
        }

        public WrongConsumerSpacePack[] GetWrongPacks()
        {
            return
                this
                .Packs
                .Select(pair => pair.Value)
                .Select(advp => advp.WrongPack)
                .Where(option => option != null)
                .Select(option => option.Value)
                .ToArray();
        }
    }
}
