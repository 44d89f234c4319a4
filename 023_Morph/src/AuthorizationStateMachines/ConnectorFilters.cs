/*
 * Predicate and selector function objects over data connectors, each subclassing FSharpFunc so it
 * can be passed wherever F# code expects a function value, such as a filter or map.
 * RuntimeAvailableFilter captures a DataConnectorCollection and asks it about each connector. The
 * other three filters test the connector's runtime type, and ConnectorNameSelector reads its Name.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;

namespace AuthorizationStateMachines;

internal static class ConnectorFilters
{
	[Serializable]
	internal sealed class RuntimeAvailableFilter : FSharpFunc<DataConnectorBase, bool>
	{
		/// <summary>
		/// Captured at construction and consulted on every Invoke; the filter holds no other state.
		/// </summary>
		public DataConnectorCollection collection;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal RuntimeAvailableFilter(DataConnectorCollection collection)
		{
			this.collection = collection;
		}

		public override bool Invoke(DataConnectorBase connector)
		{
			return collection.IsRuntimeAvailable(connector);
		}
	}

	[Serializable]
	internal sealed class EmailFetchableFilter : FSharpFunc<DataConnectorBase, bool>
	{
		[global::System.Diagnostics.DebuggerNonUserCode]
		internal EmailFetchableFilter()
		{
		}

		public override bool Invoke(DataConnectorBase x)
		{
			// True for any connector implementing ICanFetchEmail, subclasses included; a null
			// connector gives false rather than throwing, as do the type tests in the two filters
			// below.
			return x is ICanFetchEmail;
		}

		/// <summary>
		/// The filter is stateless, so this one shared object can serve every caller instead of
		/// allocating per use.
		/// </summary>
		internal static readonly EmailFetchableFilter Instance = new EmailFetchableFilter();
	}

	[Serializable]
	internal sealed class DbConnectorFilter : FSharpFunc<DataConnectorBase, bool>
	{
		[global::System.Diagnostics.DebuggerNonUserCode]
		internal DbConnectorFilter()
		{
		}

		public override bool Invoke(DataConnectorBase x)
		{
			return x is DbDataConnectorBase;
		}

		internal static readonly DbConnectorFilter Instance = new DbConnectorFilter();
	}

	[Serializable]
	internal sealed class WebLocationFilter : FSharpFunc<DataConnectorBase, bool>
	{
		[global::System.Diagnostics.DebuggerNonUserCode]
		internal WebLocationFilter()
		{
		}

		public override bool Invoke(DataConnectorBase x)
		{
			return x is WebLocationDataConnector;
		}

		internal static readonly WebLocationFilter Instance = new WebLocationFilter();
	}

	[Serializable]
	internal sealed class ConnectorNameSelector : FSharpFunc<DataConnectorBase, string>
	{
		[global::System.Diagnostics.DebuggerNonUserCode]
		internal ConnectorNameSelector()
		{
		}

		public override string Invoke(DataConnectorBase _arg1)
		{
			// Reads Name directly, so a null connector throws NullReferenceException rather than
			// yielding null.
			return _arg1.Name;
		}

		internal static readonly ConnectorNameSelector Instance = new ConnectorNameSelector();
	}
}
