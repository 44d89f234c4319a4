using System;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views;


/// <summary>
/// This is a UI element.
/// </summary>
internal sealed partial class FavoriteProjectsControl
{
    // ********************************
    // CONSTRUCTORS
    // ********************************
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="FavoriteProjectsControl" /> class.
    /// </summary>
    public FavoriteProjectsControl()
    {
        // Must run first so ProjectList and the context menu resource exist before they are used
        // below.
        InitializeComponent();

        // Initialization
        ProjectList.ItemContextMenu = FindContextMenu();
        // Shown in place of the list whenever it has no projects.
        ProjectList.SetEmptyMessage(Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548509659)));
    }
    #endregion Constructors

    #region XAML Response Handlers of Visual Inputs

    /// <summary>
    /// Invoked when the user control is loaded.
    /// Performs respective initialization.
    /// </summary>
    void Control_OnLoaded(object sender, RoutedEventArgs e)
    {
        // In the designer there is no global favourites manager to read from, so loading stops
        // here.
        if (WpfUtil.IsDesignMode())
        {
            return;
        }

        // Only refreshes when the list already holds items; an empty list is left with its empty
        // message.
        if (IsProjectFavorite())
        {
            RefreshFavorites();
        }
    }

    #endregion

    // ********************************
    // Private methods
    // ********************************

    /// <summary>
    /// Loads the favorite projects into the list.
    /// </summary>
    public void RefreshFavorites()
    {
        ProjectList.LoadProjects(Global.FavoriteProjectsManager.GetList());
    }

    /// <summary>
    /// Determines whether the project list is populated.
    /// </summary>
    public bool IsProjectFavorite()
    {
        return ProjectList.IsPopulated();
    }
    /// <summary>
    /// Every item shares this one menu resource, so the key must match the one in the XAML
    /// resources.
    /// </summary>
    ContextMenu FindContextMenu()
    {
        return (ContextMenu)FindResource("favoriteProjectItemContextMenu");
    }

    /// <summary>
    /// Handles the Click event of the open menu item.
    /// </summary>
    void FavoriteProjectItemOpen_OnClick(object sender, RoutedEventArgs args)
    {
        // PlacementTarget is the item the menu was opened on, which is how the handlers know which
        // project was clicked.
        ProjectList.OpenProject(ProjectList.GetProjectPath(FindContextMenu().PlacementTarget));
    }

    void FavoriteProjectItemOpenInNewInstance_OnClick(object sender, RoutedEventArgs e)
    {
        Global.OpenProjectInNewInstance(ProjectList.GetProjectPath(FindContextMenu().PlacementTarget), null);
    }

    /// <summary>
    /// Exceptions from opening the folder are handed to the global handler rather than left to
    /// escape the click handler.
    /// </summary>
    void FavoriteProjectItemExplore_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            FileSystemUtil.ExploreFile(ProjectList.GetProjectPath(FindContextMenu().PlacementTarget));
        }
        catch (Exception ex)
        {
            Global.HandleException(ex, null, null);
        }
    }


    /// <summary>
    /// The list is not reloaded here; it changes only when RefreshFavorites is called.
    /// </summary>
    void FavoriteProjectItemRemoveFromFavorites_OnClick(object sender, RoutedEventArgs e)
    {
        Global.FavoriteProjectsManager.RemoveFromFavorites(ProjectList.GetProjectPath(FindContextMenu().PlacementTarget));
    }



}
