using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using System;

namespace Morph.ServerLink {
  partial class ServerFileSelector {
    /// <summary>
    /// Event raised when connection status changed   
    /// </summary>        
    /// <remarks>EventArgs.Empty</remarks>
    protected virtual void OnDataConnectorChanged(EventArgs e) {
      // Null when no handler is subscribed; the null-conditional call then does nothing.
      DataConnectorChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Event raised when file selection changed    
    /// </summary>        
    /// <remarks>EventArgs.Empty</remarks>
    protected virtual void OnSelectionChanged(EventArgs e) {
      // Raised after the control availability is updated for the new selection.
      SelectionChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Event raised when an item is double clicked
    /// </summary>        
    protected virtual void OnItemDoubleClick(ObjectEventArgs e) {
      // Passes the browser's event arguments on unchanged to subscribers.
      ItemDoubleClick?.Invoke(this, e);
    }
  }
}
