namespace Morph.DataServices
{
    public static partial class JsonHelper
    {
        /// <summary>
        /// The index of the last '.' outside every ['...'] segment, found by walking
        /// getFirstNonEscapedDotIndex from the start; -1 if there is none. For example, "a.['b.c']"
        /// gives 1.
        /// </summary>
        public static int getLastNonEscapedDotIndex(string path)
        {
            int last = -1;
            int index = getFirstNonEscapedDotIndex(path, 0);
            while (index >= 0)
            {
                last = index;
                index = getFirstNonEscapedDotIndex(path, index + 1);
            }
            return last;
        }
    }
}
