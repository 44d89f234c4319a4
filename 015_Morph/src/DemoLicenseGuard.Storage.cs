// Read and Write of the demo key usage record (src/DemoLicenseGuard.cs): the key last used on this
// account and how many accounts have used it, kept in the user's local licensing folder beside the
// licence token cache (LicensingUtil.GetDesktopEnvironmentInfo).
using System;
using System.IO;
using Microsoft.FSharp.Core;

internal static partial class DemoLicenseGuard
{
    internal sealed partial class DemoLicenseStorage
    {
        private static string StoragePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            "TordaNix",
            "Licensing",
            "demo-key-usage");

        /// <summary>
        /// None when nothing was stored yet. A record that cannot be read or parsed throws, and the
        /// licence check turns that into a licence error rather than a fresh count.
        /// </summary>
        public FSharpOption<Tuple<string, int>> Read()
        {
            if (!File.Exists(StoragePath))
            {
                return null;
            }
            string[] lines = File.ReadAllLines(StoragePath);
            if (lines.Length < 2)
            {
                throw new InvalidDataException("The demo key usage record is incomplete: " + StoragePath);
            }
            return FSharpOption<Tuple<string, int>>.Some(Tuple.Create(lines[0], int.Parse(lines[1], System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void Write(Tuple<string, int> data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StoragePath));
            File.WriteAllLines(StoragePath, new[] { data.Item1, data.Item2.ToString(System.Globalization.CultureInfo.InvariantCulture) });
        }
    }
}
