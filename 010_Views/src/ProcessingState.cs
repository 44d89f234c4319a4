/*
 * Models a processing state as an abstract base with nested subclasses. IdleState carries no data,
 * and CompletedState carries an F# option of SnapshotInfo, which is a name paired with a
 * timestamp. Callers tell the states apart by their type. A completed state can hold no snapshot,
 * when the option is None.
 */
using System;

using Microsoft.FSharp.Core;

public abstract class ProcessingState {
    // Constructors

    protected ProcessingState() {
    }

    public sealed class IdleState : ProcessingState {
      // Constructors

      public IdleState() {
      }
    }

    public sealed class CompletedState : ProcessingState
    {
        // Constructors

        public CompletedState(FSharpOption<SnapshotInfo> snapshot) {
            this._snapshot = snapshot;
        }

        // Methods

        public FSharpOption<SnapshotInfo> GetSnapshot() {
            return _snapshot;
        }

        // Fields

        private readonly FSharpOption<SnapshotInfo> _snapshot;
    }

    public sealed class SnapshotInfo
    {
        // Constructors

        public SnapshotInfo(string name, DateTime timestamp) {
            this._name = name;
            _timestamp = timestamp;
        }

        // Properties

        public string Name => _name;

        // Methods

        public DateTime GetTimestamp() {
            return _timestamp;
        }

        // Fields

        private readonly string _name = string.Empty;
        private readonly DateTime _timestamp;
    }
}
