#nullable disable
namespace FieldProfiling
{
  using System.Collections.Generic;
  using Morph.DataServices;

  internal static partial class ResourceHelpers
  {
    internal sealed partial class ResourceInfoPredicate
    {
      /// <summary>
      /// True for an idle entry, one whose resource no owner holds; RemoveIdleResources takes
      /// these out.
      /// </summary>
      public override bool Invoke(KeyValuePair<string, ResourceInfo> entry) => !entry.Value.IsHeld();
    }
  }
}
