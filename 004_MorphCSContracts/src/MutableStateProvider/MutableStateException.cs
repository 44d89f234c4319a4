using System;

namespace Morph.CSContracts.MutableStateProvider {

   /// <summary>
   /// An exception related to mutable states
   /// </summary>
   public class MutableStateException : Exception {

      /// <summary>
      /// Create a new exception
      /// </summary>
      /// <param name="message">The message associated with this exception</param>
      public MutableStateException (string message) : base (message) { }
   }
}
