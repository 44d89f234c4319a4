namespace Morph.DataConnectors
{
   /// <summary>
   /// Data connector editor hosting the TeradataConnectionControl
   /// </summary>
   internal class TeradataDataConnectorControl : DataConnectorEditor2<TeradataConnectionControl>
   {
      /// <summary>
      /// Initializes a new instance of the TeradataDataConnectorControl class.
      /// </summary>
      public TeradataDataConnectorControl() : base(true)
      {
      }
   }
}
