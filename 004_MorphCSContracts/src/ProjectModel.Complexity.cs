namespace Morph.CSContracts
{
    /// <summary>
    /// How demanding the project is (the home screen's recent and example project lists show it beside the note of
    /// the start module); a file without the attribute reads as Beginner.
    /// </summary>
    public partial class Project
    {
        public ComplexityLevel ComplexityLevel { get; set; }

        /// <summary>
        /// Reads the project file at filePath for viewing only, so that the note of its start module and its
        /// complexity level can be shown.
        /// </summary>
        public void ReadNoteAndComplexity(string filePath)
        {
            ReadFile(filePath, true);
        }
    }
}
