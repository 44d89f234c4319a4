/*
 * Wraps an ActionInfo for list display, forwarding its DisplayName and Image so bindings read them
 * from the wrapper.
 */
using System.Windows.Media;

using Morph.CSContracts.Capabilities;

namespace Morph.Capabilities
{
  class ActionListItem
  {
    #region Constructors and Destructors
    public ActionListItem(ActionInfo mapping)
    {
      Mapping = mapping;
    }
	  #endregion

    #region Instance Properties
    public ActionInfo Mapping { get; private set; }
    public string DisplayName => Mapping.DisplayName;
    public ImageSource Image => Mapping.Image;
    #endregion
  }
}
