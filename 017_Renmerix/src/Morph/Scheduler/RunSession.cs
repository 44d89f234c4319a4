/*
 * Holds the record of one job run: its identity, trigger kind and repository path, plus
 * parameters, result table name, error lists, result table and a cancel flag. Every property only
 * reads or writes its backing field, with no checks or copying, and code in the same assembly can
 * also write the three fields that are read-only to the public.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Errors;

namespace Morph.Scheduler
{
    /// <summary>
    /// For serialization to succeed, every type stored in these fields must also be serializable,
    /// since none is excluded.
    /// </summary>
    [Serializable]
    public class RunSession
    {
        internal Guid executionId;
        internal JobTriggerType triggerType;
        internal string repositoryPath;
        internal System.Collections.Generic.List<JobParameter> parameterList;
        /// <summary>
        /// An absent name is FSharpOption None, which is null at run time, so test IsSome or IsNone
        /// before reading Value.
        /// </summary>
        internal Microsoft.FSharp.Core.FSharpOption<string> resultTableLabel;
        internal Microsoft.FSharp.Core.FSharpOption<Morph.CSContracts.Errors.Error[]> errorRecords;
        /// <summary>
        /// Stays null until assigned, unlike the optional fields beside it.
        /// </summary>
        internal JobExecutionError[] executionFaults;
        internal Microsoft.FSharp.Core.FSharpOption<Morph.CSContracts.Table> resultData;
        internal bool cancelRequested;

        public Guid JobExecutionID {
            get {
                return this.@executionId;
            }
        }

        public JobTriggerType Trigger {
            get {
                return this.@triggerType;
            }
        }

        public string RepositoryFilePath {
            get {
                return this.@repositoryPath;
            }
        }

        /// <summary>
        /// The getter hands out the live list, so changes to it change this session's parameters.
        /// </summary>
        public System.Collections.Generic.List<JobParameter> JobParameters {
            get {
                return this.@parameterList;
            }
            set {
                this.@parameterList = value;
            }
        }

        public Microsoft.FSharp.Core.FSharpOption<string> ResultTableName {
            get {
                return this.@resultTableLabel;
            }
            set {
                this.@resultTableLabel = value;
            }
        }

        public Microsoft.FSharp.Core.FSharpOption<Morph.CSContracts.Errors.Error[]> Errors {
            get {
                return this.@errorRecords;
            }
            set {
                this.@errorRecords = value;
            }
        }

        public JobExecutionError[] JobErrors {
            get {
                return this.@executionFaults;
            }
            set {
                this.@executionFaults = value;
            }
        }

        public Microsoft.FSharp.Core.FSharpOption<Table> ResultTable {
            get {
                return this.@resultData;
            }
            set {
                this.@resultData = value;
            }
        }

        /// <summary>
        /// Only records the request; nothing here stops a running job.
        /// </summary>
        public bool IsCanceled {
            get {
                return this.@cancelRequested;
            }
            set {
                this.@cancelRequested = value;
            }
        }
    }
}
