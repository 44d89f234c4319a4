/*
 * Builds one row of a module bar as a three-column grid: a start-module icon, the module name, and
 * a narrow border strip, with a hidden text box laid over the name cell for in-place renaming.
 * Clicks and the Return key select the module through the owning ModuleBarControl, and a double
 * click on the module that is already selected starts a rename. The edit flag links BeginRename,
 * CommitRename and CancelRename: commit and cancel act only while it is set, and losing focus
 * tries to commit and falls back to cancelling. UpdateVisuals reads the project's selected and
 * start modules to set the highlight and the icon's visibility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Morph.CSContracts;
using Morph.Workflow.ModuleBar;
using Morph.Wpf.Common.Utils;

sealed class ModuleBarItem : Grid
{
    readonly TextBlock moduleNameControl;
    readonly Image startModuleControl;
    readonly Border containerControl;
    readonly TextBox newModuleNameControl;
    readonly ModuleBarControl moduleBarControl;

    /// <summary>
    /// Compared by reference, not by value, against the owner's current, selected and start
    /// modules.
    /// </summary>
    Module module;
    /// <summary>
    /// True from BeginRename until a successful commit or a cancel.
    /// </summary>
    bool isInEdit;

    #region Constructors

    public ModuleBarItem()
    {
        Focusable = true;
        // FindResource throws if the key cannot be resolved, so the style must be reachable when
        // the item is created.
        FocusVisualStyle = (Style)FindResource("Accent.FocusVisual");
        Height = 35;
        
        // Makes the item its own focus scope, so logical focus inside it is tracked apart from the
        // rest of the window.
        FocusManager.SetIsFocusScope(this, true);
    }
        
    public ModuleBarItem(Module module, ModuleBarControl moduleBarControl, ContextMenu contextMenu) : this()
    {
        this.moduleBarControl = moduleBarControl;
        this.module = module;
        
        // Column 0 is a 26-pixel slot for the start icon, column 1 takes the remaining width for
        // the name, and column 2 is a 4-pixel strip for the border.
        WpfUtil.AddGridColumns(this, [new GridLength(26.0, GridUnitType.Pixel), new GridLength(1.0, GridUnitType.Star), new GridLength(4.0, GridUnitType.Pixel) ]);

        this.moduleNameControl = ControlFactory.CreateTextBlock(this.module.Name, new Thickness(5, 5, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null);
        WpfUtil.AddToGrid(this.moduleNameControl, this, 1, 0, 1, 1);

        this.startModuleControl = ControlFactory.CreateImage(ResourceLoader.GetImage("Icons/Start.png"), 16, 16, new Thickness(10, 0, 0, 0), HorizontalAlignment.Left, VerticalAlignment.Center, "StartModuleToolTip");
        WpfUtil.AddToGrid(this.startModuleControl, this, 0, 0, 1, 1);
        
        this.containerControl = ControlFactory.CreateBorder(
            null, 
            "C.Brush.Divider", 
            "C.Brush.Module", 
            new Thickness(0),
            null,
            null,
            null);
        WpfUtil.AddToGrid(this.containerControl, this, 2, 0, 1, 1);
        
        this.newModuleNameControl = ControlFactory.CreateTextBox(null, null, 24, new Thickness(4, 0, 9, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
        this.newModuleNameControl.MaxLength = 30;
        this.newModuleNameControl.KeyDown += NewModuleNameControlOnKeyDown;
        this.newModuleNameControl.LostFocus += NewModuleNameControlOnLostFocus;
        // Both focus-loss events are handled, so a single loss of focus can reach CommitRename
        // twice; after a first success the flag is clear, the second call returns false and
        // CancelRename does nothing.
        this.newModuleNameControl.LostKeyboardFocus += NewModuleNameControlOnLostKeyboardFocus;
        WpfUtil.SetVisibility(false, [this.newModuleNameControl]);
        // Shares column 1 with the name text block; only one of the two is visible at a time.
        WpfUtil.AddToGrid(this.newModuleNameControl, this, 1, 0, 1, 1);
        this.ContextMenu = contextMenu;      
        
        // Reads moduleBarControl.Project, so the owner must already have a project when the item
        // is built.
        this.UpdateVisuals();
    }
    #endregion

    #region Event Handlers
    
    private void NewModuleNameControlOnKeyDown(Object sender, KeyEventArgs keyEventArgs)
    {
        // Return commits; if RenameModule rejects the name, the box stays open so the user can
        // correct it.
        if (keyEventArgs.Key == Key.Return)
        {
            CommitRename();
            keyEventArgs.Handled = true;
            return;
        }

        if (keyEventArgs.Key == Key.Escape)
        {
            CancelRename();
            keyEventArgs.Handled = true;
        }
    }
        
    private void NewModuleNameControlOnLostFocus(Object sender, RoutedEventArgs routedEventArgs)
    {
        // A rejected name leaves the edit open, so the cancel brings back the old label and drops
        // the typed text.
        var renamed = CommitRename();
        if (!renamed)
        {
            CancelRename();
        }
    }
        
    private void NewModuleNameControlOnLostKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
    {
        var renamed = CommitRename();
        if (!renamed)
        {
            CancelRename();
        }
    }
    
    protected override void OnKeyUp(KeyEventArgs e)
    {
        // Reacts only when the item itself holds keyboard focus, not when the rename box inside it
        // does.
        if (!IsKeyboardFocused)
        {
            return;
        }
        
        // The Apps (context menu) key opens the item's menu just below it.
        if (e.Key == Key.Apps && this.ContextMenu is not null)
        {
            this.ContextMenu.PlacementTarget = this;
            this.ContextMenu.Placement = PlacementMode.Bottom;
            this.ContextMenu.IsOpen = true;
            e.Handled = true;            
        }
        else if (e.Key == Key.Return)
        {
            moduleBarControl.SelectModule(module);
            e.Handled = true;
        }
        base.OnKeyUp(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        // A click on the module that is already selected does nothing more; for any other module,
        // pending side-bar changes are committed without force first.
        if (!ReferenceEquals(moduleBarControl.Module, module))
        {
            var renameAllowed = moduleBarControl.WorkArea.SideBar.CommitChanges(force:false);
            // Returns only when CommitChanges yields false; true and null both let the selection
            // go ahead.
            if (!renameAllowed ?? false)
            {
                return;
            }
            this.Focus();
            moduleBarControl.SelectModule(module); // Selecting clicked module
        }
        base.OnMouseUp(e);
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // A double click on the selected module commits side-bar changes with force before the
        // rename starts.
        if (e.ClickCount == 2 && ReferenceEquals(moduleBarControl.Module, module))
        {
            var renameAllowed = moduleBarControl.WorkArea.SideBar.CommitChanges(force:true);
            if (!renameAllowed ?? false)
            {
                return;
            }
                
            BeginRename();
            // Marking the preview event handled stops the bubbling mouse-down from reaching the
            // controls inside the row.
            e.Handled = true;
        }
        base.OnPreviewMouseLeftButtonDown(e);
    }

    #endregion

     
    public Module GetModule()
    {
        return this.module;
    }

    public void SetModule(Module m)
    {
        // The reference check skips work when the same instance is passed again; a different
        // instance with an equal name still rewrites the label.
        if (!ReferenceEquals(this.module, m))
        {
            this.module = m;    
            this.moduleNameControl.Text = this.module.Name;
        } 
    }
     
    public void UpdateVisuals()
    {
        // The selected module gets an accent name background and a content-coloured border strip;
        // other rows get a transparent name and a strip that matches the grid's background.
        this.moduleNameControl.Background = (ReferenceEquals(this.module, this.moduleBarControl.Project.SelectedModule)) ? (Brush)FindResource("B.Brush.Accent") : (Brush)FindResource("B.Brush.Transparent");
        this.containerControl.Background = (ReferenceEquals(this.module, this.moduleBarControl.Project.SelectedModule)) ? (Brush)FindResource("B.Brush.Content1") : this.Background;
        WpfUtil.SetVisibility(ReferenceEquals(this.module, this.moduleBarControl.Project.StartModule), [this.startModuleControl]);
    }
        
    #region Editing Module Name
    public bool GetIsEditing()
    {
        return isInEdit;
    }

    void SetInEdit(bool inEdit)
    {
        isInEdit = inEdit;
    }

    /// <summary>
    /// Swaps the label for the rename box, fills it with the current name and moves focus into it.
    /// </summary>
    public void BeginRename()
    {
        WpfUtil.SetVisibility(false, [moduleNameControl]);
        WpfUtil.SetVisibility(true, [newModuleNameControl]);
        newModuleNameControl.Text = module.Name;
        newModuleNameControl.Focus();
        this.SetInEdit(true);
    }

    /// <summary>
    /// Returns false when not editing. If the trimmed text equals the current name, RenameModule is
    /// not called. If RenameModule rejects the name, the box stays visible, the flag stays set and
    /// false is returned; otherwise the label is updated and the edit ends.
    /// </summary>
    public bool CommitRename()
    {
        if (GetIsEditing())
        {   
            var newName = newModuleNameControl.Text.Trim();
            if (newName != module.Name)
            {
                var nameApllied = moduleBarControl.RenameModule(newName);
                if (nameApllied)
                    moduleNameControl.Text = newName;
                else
                    return false;
            }
            WpfUtil.SetVisibility(true, [moduleNameControl]);
            WpfUtil.SetVisibility(false, [newModuleNameControl]);
            this.SetInEdit(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Restores the label without calling RenameModule; the typed text stays in the hidden box
    /// until BeginRename overwrites it.
    /// </summary>
    public void CancelRename()
    {
        if (GetIsEditing())
        {
            WpfUtil.SetVisibility(true, [moduleNameControl]);
            WpfUtil.SetVisibility(false, [newModuleNameControl]);
            this.SetInEdit(false);
        }
    }
    #endregion
}
