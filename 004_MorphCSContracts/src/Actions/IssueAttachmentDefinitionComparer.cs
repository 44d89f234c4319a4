/*
 * Compares issue attachment definitions by type and then only by the fields that type uses.
 * Hashing by type alone stays consistent with this, because definitions of different types never
 * compare equal.
 */
using System.Linq;
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class IssueAttachmentDefinitionComparer : IEqualityComparer<IssueAttachmentDefinition>
    {
        public IssueAttachmentDefinitionComparer() { }

        public bool Equals(IssueAttachmentDefinition x, IssueAttachmentDefinition y)
        {
            // Two nulls also compare unequal, so a null never matches even itself.
            if(x == null || y == null)
            {
                return false;
            }
            else if(x.Type != y.Type)
            {
                   return false;
            }
            else if(x.Type == IssueAttachmentType.ServerFile)
            {
                   // When x's value is null the null-conditional yields null, and null != true is
                   // true, so a null path matches nothing, not even another null path.
                   if(x.ServerFilePath?.Equals(y.ServerFilePath) != true)
                       return false;
            }
            else if(x.Type == IssueAttachmentType.ServerFolder)
            {
                   if(x.ServerFolderPath?.Equals(y.ServerFolderPath) != true)
                       return false;
            }
            else if(x.Type == IssueAttachmentType.WebLink)
            {
                   if(x.Url?.Equals(y.Url) != true)
                      return false;
            }
            else if(x.Type == IssueAttachmentType.CatalogAsset)
            {
                   // Parameter lists must then match in length and order, element by element.
                   if(x.Asset?.Equals(y.Asset) != true)
                       return false;
                   else if(!x.AssetParameters.SequenceEqual(y.AssetParameters, new CallParameterComparer()))
                       return false;
            }
            else if(x.Type == IssueAttachmentType.ServerTask)
            {
                   if(x.ServerTask?.Equals(y.ServerTask) != true)
                       return false;
                   else if(!x.ServerTaskParameters.SequenceEqual(y.ServerTaskParameters, new MorphServerTaskParameterComparer()))
                       return false;
            }

            // Types without a branch match on type alone.
            return true;
        }

        public int GetHashCode(IssueAttachmentDefinition obj)
        {
            return obj == null ? 0 : obj.Type.GetHashCode();
        }
    }
}
