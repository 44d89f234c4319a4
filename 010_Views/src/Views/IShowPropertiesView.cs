namespace Views
{
    /// <summary>
    /// A panel that shows properties the user can change: the apply/revert dialog asks it to apply the pending
    /// changes (false when they could not be applied) or to revert them, showing the properties again if asked.
    /// The sidebar panels (WorkAreaPanelBase) hold these two steps.
    /// </summary>
    internal interface IShowPropertiesView
    {
        bool Apply();

        void Revert(bool showProperties);
    }
}
