/*
 * Orders two ServerLicenseFeatureSet values field by field: haa, then hab, then hac, then had. It
 * returns -1, 0 or 1 from the first field that differs. Both methods run the same steps, and each
 * returns a positive incoming n before reading any field.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace App.Connectors
{
  internal static class LicenseFeatureComparer
  {
    internal static int CompareFeatureSetsGeneric(ServerLicenseFeatureSet @this, ServerLicenseFeatureSet obj, int n, Unit unitVar)
    {
      // Only a positive n short-circuits. A zero or negative n falls through, and its value is not
      // used again.
      if (n > 0)
      {
        return n;
      }

      int num;
      int num2 = @this.haa;
      int num3 = obj.haa;
      // This yields exactly 1, 0 or -1 without subtracting the ints. For example, 5 against 9
      // gives 0 - 1 = -1.
      num = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
      if (num < 0)
      {
        return num;
      }

      if (num > 0)
      {
        return num;
      }

      num3 = @this.hab;
      int num4 = obj.hab;
      num2 = ((num3 > num4) ? 1 : 0) - ((num3 < num4) ? 1 : 0);
      if (num2 < 0)
      {
        return num2;
      }

      if (num2 > 0)
      {
        return num2;
      }

      bool flag = @this.hac;
      bool flag2 = obj.hac;
      // false sorts below true: true against false gives 1 - 0 = 1.
      num3 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
      if (num3 < 0)
      {
        return num3;
      }

      if (num3 > 0)
      {
        return num3;
      }

      flag = @this.had;
      flag2 = obj.had;
      return (flag ? 1 : 0) - (flag2 ? 1 : 0);
    }

    internal static int CompareFeatureSets(ServerLicenseFeatureSet @this, ServerLicenseFeatureSet objTemp, int n, Unit unitVar)
    {
      if (n > 0)
      {
        return n;
      }

      int num = @this.haa;
      int num2 = objTemp.haa;
      int num3 = ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
      if (num3 < 0)
      {
        return num3;
      }

      if (num3 > 0)
      {
        return num3;
      }

      num2 = @this.hab;
      int num4 = objTemp.hab;
      num = ((num2 > num4) ? 1 : 0) - ((num2 < num4) ? 1 : 0);
      if (num < 0)
      {
        return num;
      }

      if (num > 0)
      {
        return num;
      }

      bool flag = @this.hac;
      bool flag2 = objTemp.hac;
      num2 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
      if (num2 < 0)
      {
        return num2;
      }

      if (num2 > 0)
      {
        return num2;
      }

      flag = @this.had;
      flag2 = objTemp.had;
      return (flag ? 1 : 0) - (flag2 ? 1 : 0);
    }
  }
}
