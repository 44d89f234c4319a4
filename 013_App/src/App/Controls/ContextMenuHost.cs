/*
 * Gives SplitButtonControl a ContextMenu as its drop-down by overriding IsMenuOpen and OpenMenu,
 * opening the menu below the given placement target. Replacing Menu moves the Closed subscription
 * to the new menu, and each close calls the base RefreshBrushes.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Controls;

internal sealed class ContextMenuHost : SplitButtonControl
{
    #region Constructor

    public ContextMenuHost()
    {
        Menu = new ContextMenu();
    }

    #endregion

    #region Fields

    private ContextMenu currentUIElement;

    #endregion
    
    #region Properties

    public ContextMenu Menu
    {
        get { return currentUIElement;  }
        // A null value clears the menu; a replaced menu loses its Closed subscription to this host.
        set 
        { 
            if (currentUIElement != null) currentUIElement.Closed -= ContextMenu_Closed;
            currentUIElement = value;
            if (currentUIElement != null) currentUIElement.Closed += ContextMenu_Closed;
        }
    }

    #endregion

    #region Override Methods

    protected override bool IsMenuOpen()
    {
        return currentUIElement != null && currentUIElement.IsOpen;
    }

    protected override void OpenMenu(UIElement uiPlacementTarget)
    {
        // A menu that is already open is left alone, so its placement target is not changed while
        // shown.
        if (currentUIElement != null && !currentUIElement.IsOpen)
        {
            currentUIElement.PlacementTarget = uiPlacementTarget;
            currentUIElement.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            currentUIElement.IsOpen = true;
        }
    }
    #endregion

    #region On Events

    private void ContextMenu_Closed(object sender, RoutedEventArgs e)
    {
        RefreshBrushes();
    }

    #endregion
}
