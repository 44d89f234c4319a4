namespace Morph
{
    /// <summary>
    /// Texts of the move object and add parameter dialogs (a resource class the tree does not hold; each text is read
    /// off its name, {0} where the dialog formats in the kind of object it moves).
    /// </summary>
    internal static class transparentResources
    {
        public const string MoveObjectDialog_Title = "Move";
        public const string MoveObjectDialog_TxtNameToolTip = "Name of the new {0}";
        public const string MoveObjectDialog_MsgNoParentSelected = "Select the {0} to move to.";
        public const string MoveObjectDialog_MsgNameIsRequired = "Enter the name of the new {0}.";
        public const string AddParameterDialog_Title = "Add parameter";
        public const string AddParameterDialog_MsgNameIsRequired = "Enter the name of the parameter.";
        public const string AddParameterDialog_MsgParameterWithSameNameAlreadyExists = "A parameter with the same name already exists.";
        public const string AddParameterDialog_MsgLabelIsNotUnique = "Another parameter has the same label.";
        public const string AddParameterDialog_MsgCreateParameterError = "create the parameter";
    }
}
