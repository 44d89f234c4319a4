/*
 * Decides whether a demo license may be used by an account, keeping the last account name and a
 * count of account changes in the supplied storage and refusing once that count would pass three.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class DemoLicenseGuard
{
    [DebuggerNonUserCode]
    internal static int TrialUseLimit()
    {
      return 3;
    }

    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static bool CheckDemoLicense(LicenseStorage.StoredLicense license, string accountName, Morph.Engine.Licensing.Types.IDemoLicenseDataStorage demoStorage)
    {
      // An inactive license passes at once, without reading or writing storage.
      if (!license.IsActive)
      {
        return true;
      }
      Tuple<string, int> name;
      var demoUsers = demoStorage.Read();
      if (demoUsers != null)
      {
        name = demoUsers.Value;
      }
      else
      {
        // A missing record counts as an empty name with count zero, so the first account brings
        // the count to 1.
        name = Tuple.Create(string.Empty, 0);
      }
      var tuple = name;
      var count = tuple.Item2;
      var item = tuple.Item1;
      {
        var flag = !string.Equals(item, accountName);
        int num;
        if (flag)
        {
          num = count + 1;
        }
        else
        {
          num = count;
        }
        var count2 = num;
        // Stored ("a", 3) with account "b" gives 4, which is refused; account "a" keeps 3 and
        // passes.
        var flag2 = count2 > 3;
        // A refused or unchanged call leaves the stored record as it was.
        if (flag && !flag2)
        {
          demoStorage.Write(Tuple.Create(accountName, count2));
        }
        var result = !flag2;
        return result;
      }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    internal sealed partial class DemoLicenseStorage
        : Morph.Engine.Licensing.Types.IDemoLicenseDataStorage
    {
      internal string Slot1;

      internal string Slot2;

      internal string Slot3;

      internal string Slot4;

      internal string Slot5;

      internal string Slot6;
    }
}
