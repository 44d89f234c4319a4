using System;

namespace Morph.CSContracts.Util
{
    public static class ConvertUtil
    {
        public static string ToBase64UrlString(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
