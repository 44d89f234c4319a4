namespace Morph.CSContracts
{
  /// <summary>
  ///  Represents the method that will handle the WarningOccured event of a DataConnector.
  /// </summary>
  public delegate void WarningOccuredEventHandler(object sender, WarningOccuredEventArgs e);
}
