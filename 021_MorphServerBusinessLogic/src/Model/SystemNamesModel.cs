using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Model
{
    /// <summary>
    /// It is a simple JSON array of key-value pairs.
    /// </summary>
    public class SystemNamesModel
    {
        /// <summary>
        /// Never null after construction, so an empty model serialises as an empty list.
        /// </summary>
        public List<SystemNamesElement> Elements { get; set; }

        public SystemNamesModel()
        {
            Elements = new List<SystemNamesElement>();
        }
    }

    public class SystemNamesElement
    {
        public string Key { get; set; }
        
        public string Value { get; set; }
    }
}
