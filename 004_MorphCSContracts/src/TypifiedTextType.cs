using System.Collections.Generic;

namespace Morph.CSContracts
{
    ///<summary>
    /// Text type
    ///</summary>
    public enum TypifiedTextType
    {
        ///<summary>
        /// List
        ///</summary>
        List,
        ///<summary>
        /// Text
        ///</summary>
        Text,
        ///<summary>
        /// Parameter containing a text
        ///</summary>
        Parameter,
        ///<summary>
        /// First value of a named value
        ///</summary>
        FirstValue,
        ///<summary>
        /// An expression (a formula) evaluated to the value; the text editors, actions and the engine read it
        ///</summary>
        Expression,
        ///<summary>
        /// No type set (the parameter editor's empty state; an action reading it falls back to Text)
        ///</summary>
        None,
        ///<summary>
        /// A column of the input dataset, read row by row
        ///</summary>
        Column,
        // The name the parse actions use for a text given as it is
        PlainText = Text,
        // The name the module bar reads for a module name given as it is
        Constant = Text,
        // The names the JSON editors read for a text given as it is (the new node value, the new node name)
        InputStringEscaped = Text,
        Value = Text,
        // The name the catalog browser gives the item path and parameter values of the retrieve action it builds
        // (the retrieve dialog gives the same values as Text)
        PossibleNumberExpressionOrString = Text,
        // The name the catalog parameters list gives a new parameter's value (a number, given as text like the
        // values the catalog dialogs give)
        Decimal = Text,
        // The name the Tableau flow parameter list gives a value picked from the flow parameter's list of values
        // (the value editor's list option, which sets List when it is chosen)
        ReadOnlyContentMenu = List,
        // The name the Tableau flow parameter list gives a value that refers to a project parameter by its name
        ParameterName = Parameter,
        // The name the update database action's matching list gives a source column name or value typed as it is
        TextBox = Text
    }
}
