using System.Collections.Generic;

namespace Morph.CSContracts.Documentation
{
    /// <summary>
    /// User documentation is always organised using the following scheme.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Starts as an empty string, so a document whose title is never set still returns a
        /// non-null Title.
        /// </summary>
        private string _title = string.Empty;

        /// <summary>
        /// Header, footer and appendices start as empty instances, but their setters accept any
        /// value, null included.
        /// </summary>
        private Section _header = new Section();

        private Section _footer = new Section();

        private Appendices _appendices = new Appendices();

        /// <summary>
        /// Starts empty rather than null, so Sections can be enumerated on a new document without a
        /// null check.
        /// </summary>
        private List<Section> _sections = new List<Section>();

        /// <summary>
        /// Only the list's contents can change; the field is readonly and MetaTags has no setter,
        /// so callers add or remove tags on the returned list.
        /// </summary>
        private readonly List<Meta> _metaTag = new List<Meta>();

        /// <summary>
        /// Initialises instance of <see cref="Document"/>.
        /// </summary>
        public Document()
        {
        }

        /// <summary>
        /// Document title.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        /// <summary>
        /// Document header.
        /// </summary>
        public Section Header
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
            }
        }

        /// <summary>
        /// Document footer.
        /// </summary>
        public Section Footer
        {
            get
            {
                return _footer;
            }
            set
            {
                _footer = value;
            }
        }

        /// <summary>
        /// Document appendices.
        /// </summary>
        public Appendices Appendices
        {
            get
            {
                return _appendices;
            }
            set
            {
                _appendices = value;
            }
        }

        /// <summary>
        /// Document sections.
        /// </summary>
        public List<Section> Sections
        {
            // Returns the live list, so changes made through it alter this document directly.
            get
            {
                return _sections;
            }
        }

        /// <summary>
        /// Sets value of <see cref="Sections"/>.
        /// </summary>
        private void SetSections(List<Section> sections)
        {
            // Replaces the whole list; a caller still holding the old list no longer affects this
            // document.
            _sections = sections;
        }

        /// <summary>
        /// Meta tags for html of the document.
        /// </summary>
        public List<Meta> MetaTags
        {
            get
            {
                return _metaTag;
            }
        }
    }
}
