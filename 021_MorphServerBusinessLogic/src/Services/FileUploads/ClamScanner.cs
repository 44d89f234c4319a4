/*
 * Models a scanner's availability as one of two subclasses: Available carries an identity string
 * and Unavailable carries a reason, and each fixes IsAvailable. It also holds the outcome of
 * scanning a quarantined file.
 */
using System.Collections.Concurrent;
using Morph.Server.FSLogic;
using Morph.CSContracts.Logging;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public abstract class ScannerStatus {
    public abstract bool IsAvailable { get; }

    public class Available : ScannerStatus {
        public Available(string identity) { Identity = identity; }
        public string Identity { get; }
        public override bool IsAvailable => true;
    }

    public class Unavailable : ScannerStatus {
        public Unavailable(string reason) { Reason = reason; }
        public string Reason { get; }
        public override bool IsAvailable => false;
    }
}

/// <summary>
/// A plain settable result, with no member validated or given a default.
/// </summary>
public class QuarantineScanResult {
    public bool ThreatsFound { get; set; }
    public string FilePath { get; set; }
    public string ThreatName { get; set; }
    public string FullOutput { get; set; }
}
