/*
 * Two serializable conversion strategies upgrade a role's permission XML in place by appending an
 * "F" entry under its "RF" child when matchers over the existing "F" entries call for it. Each
 * returns the element it was given, so callers see the changes on their own tree.
 */
using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using App.Connectors;

namespace Morph.Server.FSLogic.Models.UserPermissions
{
    [Serializable]
    public class SpaceRolePermissionsV2ConversionStrategy : SpaceRolePermissionsConfigurationStrategy
    {
        public override XElement Convert(XElement item)
        {
            XElement filePatterns = item.Element(XName.Get("RF"));
            // With no "RF" child nothing is created, and the item comes back unchanged.
            if (filePatterns != null)
            {
                bool hasReadOrList = SeqModule.Exists<XElement>(
                    ComparisonHelpers.PermissionConfigData.RepoReadPermissionMatcher.Instance,
                    filePatterns.Elements(XName.Get("F"))
                );
                bool hasAccess = SeqModule.Exists<XElement>(
                    ComparisonHelpers.PermissionConfigData.RflAccessPermissionMatcher.Instance,
                    filePatterns.Elements(XName.Get("F"))
                );
                // "RFLAccess" is added only when the read matcher finds an entry and the access
                // matcher finds none, so a second conversion adds no duplicate.
                if (hasReadOrList && !hasAccess)
                {
                    filePatterns.Add(new XElement(XName.Get("F"), "RFLAccess"));
                }
            }
            return item;
        }
    }

    [Serializable]
    public class SpaceRolePermissionsV3ConversionStrategy : SpaceRolePermissionsConfigurationStrategy
    {
        public override XElement Convert(XElement item)
        {
            XElement filePatterns = item.Element(XName.Get("RF"));
            if (filePatterns != null)
            {
                if (SeqModule.Exists<XElement>(
                        ComparisonHelpers.PermissionConfigData.FilesHideUnHidePermissionMatcher.Instance,
                        filePatterns.Elements(XName.Get("F"))
                        )
                )
                {
                    // contains: nothing to do
                }
                else
                {
                    // This is reached only when no entry matches, which keeps repeated conversion
                    // from stacking copies.
                    filePatterns.Add(new XElement(XName.Get("F"), "FilesHideUnHideFlds"));
                }
            }
            return item;
        }
    }
}
