/*
 * Predicate and selector function values over DataConnectorBase, each built as an FSharpFunc so F#
 * code can take them as ordinary functions. Three filters keep no state and test only the
 * connector's runtime type, and each exposes one shared Instance. RuntimeAvailabilityFilter
 * instead holds a connector collection and passes every query to it. ConnectorNameSelector maps a
 * connector to its Name.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;

namespace App.Connectors
{
    static class ConnectorFilters { 

    [global::System.Serializable]
    internal sealed class RuntimeAvailabilityFilter : FSharpFunc<DataConnectorBase,bool>
    {
        /// <summary>
        /// Set once by the constructor; each Invoke asks this collection at call time, and nothing
        /// is cached here.
        /// </summary>
        public DataConnectorCollection collection;

        [DebuggerNonUserCode]
        internal RuntimeAvailabilityFilter(DataConnectorCollection collection)
        {
            this.collection = collection;
        }

        public override bool Invoke(DataConnectorBase connector)
        {
            return this.collection.IsRuntimeAvailable(connector);
        }
    }

    [global::System.Serializable]
    internal sealed class EmailFetcherFilter : FSharpFunc<DataConnectorBase,bool>
    {
        [DebuggerNonUserCode]
        internal EmailFetcherFilter()
        {
        }

        public override bool Invoke(DataConnectorBase x)
        {
            object obj = x;
            // A type test, so any class that implements ICanFetchEmail passes; a null connector
            // gives false instead of throwing.
            return obj is ICanFetchEmail;
        }
        /// <summary>
        /// The filter holds no state, so this one instance can serve every caller.
        /// </summary>
        internal static readonly EmailFetcherFilter Instance = new EmailFetcherFilter();
    }

    [global::System.Serializable]
    internal sealed class DbConnectorFilter : FSharpFunc<DataConnectorBase,bool>
    {
        [DebuggerNonUserCode]
        internal DbConnectorFilter()
        {
        }

        public override bool Invoke(DataConnectorBase x)
        {
            object obj = x;
            // Subclasses of DbDataConnectorBase also match; null gives false.
            return obj is DbDataConnectorBase;
        }
        internal static readonly DbConnectorFilter Instance = new DbConnectorFilter();
    }

    [global::System.Serializable]
    internal sealed class WebConnectorFilter : FSharpFunc<DataConnectorBase,bool>
    {
        [DebuggerNonUserCode]
        internal WebConnectorFilter()
        {
        }

        public override bool Invoke(DataConnectorBase x)
        {
            object obj = x;
            // Subclasses of WebLocationDataConnector also match; null gives false.
            return obj is WebLocationDataConnector;
        }
        internal static readonly WebConnectorFilter Instance = new WebConnectorFilter();
    }

    [global::System.Serializable]
    internal sealed class ConnectorNameSelector : FSharpFunc<DataConnectorBase,string>
    {
        [DebuggerNonUserCode]
        internal ConnectorNameSelector()
        {
        }

        public override string Invoke(DataConnectorBase _arg1)
        {
            // Reads Name directly, so a null connector throws NullReferenceException here, while
            // the type-test filters return false for it.
            return _arg1.Name;
        }
        internal static readonly ConnectorNameSelector Instance = new ConnectorNameSelector();
    }
}
}
