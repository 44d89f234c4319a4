using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// System sound type
    ///</summary>
    public enum SystemSoundType
    {
        ///<summary>
        /// Beep
        ///</summary>
        [Description("Beep")]
        Beep, 

        ///<summary>
        /// Asterisk
        ///</summary>
        [Description("Asterisk")]
        Asterisk,

        ///<summary>
        /// Exclamation
        ///</summary>
        [Description("Exclamation")]
        Exclamation, 

        ///<summary>
        /// Hand
        ///</summary>
        [Description("Hand")]
        Hand,

        ///<summary>
        /// Question
        ///</summary>
        [Description("Question")]
        Question
    }
}
