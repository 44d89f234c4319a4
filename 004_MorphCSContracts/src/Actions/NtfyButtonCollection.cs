/*
 * An ordered list of buttons persisted under a buttons element; Clone copies each button through
 * NtfyButton.Clone.
 */
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Actions
{
    public class NtfyButtonCollection : XmlPersistableCollection<NtfyButton>
    {
        public NtfyButtonCollection()
        { }

        public NtfyButtonCollection(IEnumerable<NtfyButton> items)
        {
            AddRange(items);
        }

        protected override string ElementName => "buttons";

        /// <summary>
        /// Yields each button's label text in list order and recomputes it on every enumeration.
        /// </summary>
        public IEnumerable<string> Names => this.Select(button => button.Label.Value);

        public NtfyButtonCollection Clone()
        {
            return new(this.Select(b => b.Clone()));
        }
    }
}
