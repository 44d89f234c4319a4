namespace Morph.CSContracts.Actions {
  public partial class ExportXmlAction {
    /// <summary>
    /// The texts the step is validated and described with: the property name of the file, the
    /// description format ({0} is the file) and the output description.
    /// </summary>
    private static class StringResources {
      public const string FileName = "File name";

      public const string ExportXmlAction = "Export to XML file {0}";

      public const string File = "File";
    }
  }
}
