/*
 * Builds one new column by parsing each of the action's string values with the invariant culture,
 * then returns the existing fields with that column appended at the end.
 */
namespace Morph.Engine
{
  using System;
  using System.Globalization;
  using System.Linq;
  using System.Threading;

  using Microsoft.FSharp.Core;

  using Morph.CSContracts;
  using Morph.CSContracts.Actions;
  using Morph.FSContracts;

  using Field = Morph.FSContracts.Field;

  internal static class CreateList
  {
    internal static Morph.FSContracts.Field[] Run(EvaluationContext context, CreateListAction action)
    {
      var t = action.Properties;

      var fields = t.Item2;

      var values =action.Values;
      var token = context.CancellationToken;

      // More than 1000 values is rejected before any parsing starts; exactly 1000 is still
      // accepted.
      if (values.Count > 1000) {
        var msg = $"The number of input values exceeds the max limit {1000}";
        throw new Exception(msg);
       } 
      
      var columnBuilder = new ColumnBuilder((int)values.Count ); 
      foreach (var s in values) {   
            // Cancellation is checked once per value, so a cancelled request stops partway through
            // without producing a field.
            token.ThrowIfCancellationRequested();
             columnBuilder.Add(Cell.ParseNew( s, CultureInfo.InvariantCulture, '.'));
        }
      


      var field = action.NewField(action.ColumnName, columnBuilder.ToColumn());
  
     // The converter handed to Append copies the field array element by element and throws on a
     // null array.
     return Append.array( fields, new[] { field }, FSharpFunc<Field[], Field[]>.FromConverter(a=>{ if (a==null) throw new ArgumentNullException("a"); var cl =new Field[a.Length]; for(var i=0;i<cl.Length;i++){ cl[i]=a[i];} return cl;  }), token);
    }
  }
}
