namespace Views
{
    /// <summary>
    /// How an action of the action catalog shows its help when the mouse is over it (the workflow editor setting the
    /// action tiles and buttons read): the help flyout at once on enter (the default), or through the tile's help button
    /// while the mouse moves over it.
    /// </summary>
    internal enum HoverMode
    {
        StandardToolTips,
        HoverHelpButton
    }
}
