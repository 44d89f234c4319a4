using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.DbAccess.ConfigurationsDb;

namespace AuthorizationStateMachines
{
    /// <summary>
    /// The structural comparison, equality and hash of the configurations store rows, for the fields their record
    /// members leave to it (a record compares its fields in declaration order: strings ordinally, dates by ticks,
    /// options and numbers by the comparer; a compare handed an earlier positive result returns it).
    /// </summary>
    internal static class RowOperations
    {
        private static int Compare(IComparer comp, object[] left, object[] right)
        {
            for (var i = 0; i < left.Length; i++)
            {
                var result = left[i] is string || right[i] is string
                    ? string.CompareOrdinal((string)left[i], (string)right[i])
                    : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, left[i], right[i]);
                if (result != 0) return result;
            }
            return 0;
        }

        private static bool Equal(IEqualityComparer comp, object[] left, object[] right)
        {
            for (var i = 0; i < left.Length; i++)
            {
                var equal = comp == null
                    ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left[i], right[i])
                    : LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left[i], right[i]);
                if (!equal) return false;
            }
            return true;
        }

        private static int Hash(IEqualityComparer comp, object[] fields)
        {
            var num = 0;
            for (var i = fields.Length - 1; i >= 0; i--)
            {
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, fields[i]) + ((num << 6) + (num >> 2)));
            }
            return num;
        }

        private static int Rest(int earlier, IComparer comp, object[] left, object[] right) => earlier > 0 ? earlier : Compare(comp, left, right);

        // DynamicLicenseAssignmentRow: the fields after UserName (and, without a comparer, from UserName on).
        private static object[] AfterUserName(DynamicLicenseAssignmentRow r) => new object[]
        {
            r.packNameValue, r.lastTokenIssueTimeValue, r.lastUserActivityValue, r.appVersionValue, r.appNameValue,
            r.lastIssuedTokenExpirationTimeValue, r.tokenDurationSecondsValue, r.tagsValue, r.quarantinedOnValue,
        };

        internal static int hsz(DynamicLicenseAssignmentRow row, DynamicLicenseAssignmentRow obj, int earlier, Unit unused) =>
            Rest(earlier, LanguagePrimitives.GenericComparer, AfterUserName(row), AfterUserName(obj));

        internal static int htb(IComparer comp, DynamicLicenseAssignmentRow row, DynamicLicenseAssignmentRow obj, int earlier, Unit unused) =>
            Rest(earlier, comp, AfterUserName(row), AfterUserName(obj));

        internal static int htc(IEqualityComparer comp, DynamicLicenseAssignmentRow row, Unit unused) =>
            Hash(comp, new object[] { row.idValue, row.lastUpdatedValue, row.rowVersionValue, row.userNameValue }.Concat(AfterUserName(row)));

        internal static bool htd(DynamicLicenseAssignmentRow row, DynamicLicenseAssignmentRow obj, IEqualityComparer comp, Unit unused) =>
            Equal(comp, AfterUserName(row), AfterUserName(obj));

        internal static bool hte(DynamicLicenseAssignmentRow row, DynamicLicenseAssignmentRow obj, Unit unused) =>
            string.Equals(row.userNameValue, obj.userNameValue) && Equal(null, AfterUserName(row), AfterUserName(obj));

        // WebSpaceRow: the fields after the tenant.
        private static object[] AfterTenant(WebSpaceRow r) => new object[]
        {
            r.webSpaceId, r.externalWebSpaceId, r.spaceNameNormalized, r.webSpaceConfigurationXml, r.syncTag, r.syncDate, r.signature, r.documentRev,
            r.lastUpdated,
        };

        internal static int CompareWebSpaceRowRest(WebSpaceRow row, WebSpaceRow obj, int earlier, Unit unused) =>
            Rest(earlier, LanguagePrimitives.GenericComparer, AfterTenant(row), AfterTenant(obj));

        internal static int CompareWebSpaceRowRestWithComparer(IComparer comp, WebSpaceRow row, WebSpaceRow obj, int earlier, Unit unused) =>
            Rest(earlier, comp, AfterTenant(row), AfterTenant(obj));

        internal static int HashWebSpaceRow(IEqualityComparer comp, WebSpaceRow row, Unit unused) =>
            Hash(comp, new object[] { row.tenantId }.Concat(AfterTenant(row)));

        internal static bool EqualsWebSpaceRowRestWithComparer(WebSpaceRow row, WebSpaceRow obj, IEqualityComparer comp, Unit unused) =>
            Equal(comp, AfterTenant(row), AfterTenant(obj));

        /// <summary>The plain equality checks no field before this: the tenant too.</summary>
        internal static bool EqualsWebSpaceRowRest(WebSpaceRow row, WebSpaceRow obj, Unit unused) =>
            string.Equals(row.tenantId, obj.tenantId) && Equal(null, AfterTenant(row), AfterTenant(obj));

        // WebTaskRow: the fields after the external web task id.
        private static object[] AfterExternalId(WebTaskRow r) => new object[]
        {
            r.project, r.nameNormalized, r.projectMeta, r.syncTag, r.syncDate, r.webTaskConfigurationXml, r.signature, r.documentRev, r.lastUpdated,
        };

        internal static int CompareWebTaskRowRest(WebTaskRow row, WebTaskRow obj, int earlier, Unit unused) =>
            Rest(earlier, LanguagePrimitives.GenericComparer, AfterExternalId(row), AfterExternalId(obj));

        internal static int CompareWebTaskRowRestWithComparer(IComparer comp, WebTaskRow row, WebTaskRow obj, int earlier, Unit unused) =>
            Rest(earlier, comp, AfterExternalId(row), AfterExternalId(obj));

        internal static int HashWebTaskRow(IEqualityComparer comp, WebTaskRow row, Unit unused) =>
            Hash(comp, new object[] { row.webTaskId, row.webSpaceId, row.externalWebTaskId }.Concat(AfterExternalId(row)));

        internal static bool EqualsWebTaskRowRestWithComparer(WebTaskRow row, WebTaskRow obj, IEqualityComparer comp, Unit unused) =>
            Equal(comp, AfterExternalId(row), AfterExternalId(obj));

        /// <summary>The plain equality checks the two ids before this: from the external web task id on.</summary>
        internal static bool EqualsWebTaskRowRest(WebTaskRow row, WebTaskRow obj, Unit unused) =>
            Equal(null, new object[] { row.externalWebTaskId }.Concat(AfterExternalId(row)), new object[] { obj.externalWebTaskId }.Concat(AfterExternalId(obj)));

        // AdvancedSpaceLicenseAssignmentRow: all fields, and those after the row version.
        private static object[] AfterRowVersion(AdvancedSpaceLicenseAssignmentRow r) => new object[]
        {
            r.SpaceName, r.PackName, r.LastTokenIssueTime, r.LastActivity, r.Tags,
        };

        private static object[] All(AdvancedSpaceLicenseAssignmentRow r) => new object[] { r.Id, r.LastUpdated, r.RowVersion }.Concat(AfterRowVersion(r));

        internal static bool EqualsLicenseAssignment(AdvancedSpaceLicenseAssignmentRow row, AdvancedSpaceLicenseAssignmentRow obj, IEqualityComparer comp, Unit unused) =>
            obj != null && Equal(comp, All(row), All(obj));

        internal static int HashLicenseAssignment(IEqualityComparer comp, AdvancedSpaceLicenseAssignmentRow row, Unit unused) => Hash(comp, All(row));

        internal static int CompareLicenseAssignmentTail(AdvancedSpaceLicenseAssignmentRow row, AdvancedSpaceLicenseAssignmentRow obj, Unit unused) =>
            Compare(LanguagePrimitives.GenericComparer, AfterRowVersion(row), AfterRowVersion(obj));

        internal static int CompareLicenseAssignmentTailWith(IComparer comp, AdvancedSpaceLicenseAssignmentRow row, AdvancedSpaceLicenseAssignmentRow obj, Unit unused) =>
            Compare(comp, AfterRowVersion(row), AfterRowVersion(obj));

        // WebHookEndpointBindingRow: all fields, and those after the endpoint id.
        private static object[] AfterEndpointId(WebHookEndpointBindingRow r) => new object[]
        {
            r.OnPushReceivedAction, r.SpaceName, r.TaskId, r.TaskName, r.LastUpdated,
        };

        internal static int HashEndpointBinding(IEqualityComparer comp, WebHookEndpointBindingRow row, Unit unused) =>
            Hash(comp, new object[] { row.id, row.TenantId, row.EndpointId }.Concat(AfterEndpointId(row)));

        internal static int CompareEndpointBindingTail(WebHookEndpointBindingRow row, WebHookEndpointBindingRow obj, Unit unused) =>
            Compare(LanguagePrimitives.GenericComparer, AfterEndpointId(row), AfterEndpointId(obj));

        internal static int CompareEndpointBindingTailWith(WebHookEndpointBindingRow row, WebHookEndpointBindingRow obj, Unit unused) =>
            Compare(LanguagePrimitives.GenericComparer, AfterEndpointId(row), AfterEndpointId(obj));

        private static object[] Concat(this object[] first, object[] second)
        {
            var all = new object[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }
    }
}
