using System.Text;

namespace Morph.DataServices
{
    public partial class MurMurHash3
    {
        /// <summary>
        /// The hash of the text's UTF-16 little-endian bytes (no BOM), as the licensing callers hash names.
        /// </summary>
        public string ComputeHash(string s)
        {
            return ComputeHash(new UnicodeEncoding().GetBytes(s));
        }
    }
}
