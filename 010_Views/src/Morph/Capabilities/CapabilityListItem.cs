/*
 * A list entry built from either an ActionCapability or a KnownSystem, with the DisplayName taken
 * from the enum value's description. Whichever of the two properties is not set by the constructor
 * keeps its default value.
 */
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;

namespace Morph.Capabilities;

internal class CapabilityListItem
{
  public CapabilityListItem(ActionCapability capability)
  {
    Capability = capability;
    DisplayName = EnumUtil.GetEnumDescription(capability);
  }

  public CapabilityListItem(KnownSystem system)
  {
    System = system;
    DisplayName = EnumUtil.GetEnumDescription(system);
  }

  public string DisplayName { get; set; } = string.Empty;
  public ActionCapability Capability { get; set; }
  public KnownSystem System { get; set; }
}
