/*
 * Tracks an upload session: its id, optional expiry, status text, failure reason and named upload
 * slots.
 */
using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model
{
    public class FileUploadContext
    {
        public string Id { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public string Status { get; set; }

        public string FailureReason { get; set; }
        /// <summary>
        /// Starts empty, so lookups and additions need no null check.
        /// </summary>
        public Dictionary<string, FileUploadSlot> Slots { get; set; } = new Dictionary<string, FileUploadSlot>();
    }
}
