/*
 * Holds the data behind a table result: the table, its project, a runtime name, a user and a run
 * id. Each value is exposed read-only, and only code inside this assembly can set the internal
 * fields.
 */
using System;
using Morph.CSContracts;

namespace Morph.Engine.RunSession
{
    [Serializable]
    public class RunTableResult 
    {
        internal Table SourceTable; 
        internal Project OwningProject;
        internal string RuntimeNameValue;
        internal string UserValue; 
        internal string RunIdValue; 

        public Table Table => SourceTable;
        public Project Project => OwningProject;
        public string RuntimeName => RuntimeNameValue;
        public string User => UserValue;
        public string RunId => RunIdValue;
    }
}
