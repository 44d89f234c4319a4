using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;

namespace Morph.Actions
{
    /// <summary>
    /// Two ntfy buttons are equal when they save the same settings: NtfyButton.Save writes only the fields that
    /// belong to its ButtonType, so fields of another type left behind in the editor make no difference.
    /// </summary>
    internal sealed class NtfyButtonComparer : IEqualityComparer<NtfyButton>
    {
        public bool Equals(NtfyButton x, NtfyButton y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;
            return XNode.DeepEquals(x.Save("button"), y.Save("button"));
        }

        public int GetHashCode(NtfyButton obj) => obj.ButtonType.GetHashCode();
    }
}
