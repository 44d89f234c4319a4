/*
 * Orders two shared-connector delete requests field by field, and clones data connectors through
 * an F# function object. The comparison checks requester, request time, comment, connector id and
 * space name in that order and returns the first nonzero result. Two requests therefore compare
 * equal only when all five fields match.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Server.FSLogic.Models;

namespace App.Connectors
{
    internal static class DeleteRequestComparison
    {
        internal static int CompareDeleteRequests(SharedConnectorDeleteRequest @this, SharedConnectorDeleteRequest obj, Unit unitVar)
        {
            // Uses F#'s default generic comparer for the comment and connector id steps.
            return CompareDeleteRequestsWithComparer(LanguagePrimitives.GenericComparer, @this, obj, unitVar);
        }

        internal static int CompareDeleteRequestsWithComparer(IComparer comp, SharedConnectorDeleteRequest @this, SharedConnectorDeleteRequest objTemp, Unit unitVar)
        {
            // Ordinal, case-sensitive order with null before any string: "Ann" against "Bob" is
            // negative, and the later fields are never read.
            int result = string.CompareOrdinal(@this.RequestedBy, objTemp.RequestedBy);
            if (result != 0)
            {
                return result;
            }
            result = DateTime.Compare(@this.RequestedAt, objTemp.RequestedAt);
            if (result != 0)
            {
                return result;
            }
            // The supplied comparer is used only here and for the connector id; the other fields
            // use fixed string and date ordering.
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.Comment, objTemp.Comment);
            if (result != 0)
            {
                return result;
            }
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.ConnectorId, objTemp.ConnectorId);
            if (result != 0)
            {
                return result;
            }
            return string.CompareOrdinal(@this.SpaceName, objTemp.SpaceName);
        }

        internal sealed class DataConnectorCloner : FSharpFunc<DataConnectorBase, DataConnectorBase>
        {
            /// <summary>
            /// One shared instance is enough because the cloner holds no state.
            /// </summary>
            internal static readonly DataConnectorCloner Instance = new DataConnectorCloner();

            internal DataConnectorCloner()
            {
            }

            public override DataConnectorBase Invoke(DataConnectorBase obj)
            {
                return obj.Clone();
            }
        }
    }
}
