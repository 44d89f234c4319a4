namespace Morph.CSContracts
{
    /// <summary>
    /// The texts of the desktop file manager (010 Morph.FileManager.MainScreenControl): the note it shows in place of
    /// the folder listing while no location is active, which asks to select one of the open locations, or to add one
    /// when none is open.
    /// </summary>
    public static partial class Constants
    {
        public const string SelectLocation = "Select a location.";
        public const string AddLocation = "Add a location.";
    }
}
