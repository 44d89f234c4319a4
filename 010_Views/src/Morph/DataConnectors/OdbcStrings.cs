namespace Morph.DataConnectors
{
   /// <summary>
   /// The texts of the ODBC-style connection fields read as OdbcStrings.&lt;name&gt; (the Teradata connection page's
   /// server field): without a value it is the field's language text, the name its validation message gives;
   /// with an example value it is that text with the example filled in, the field's placeholder. Texts are read
   /// through the desktop's language resources (Res), where an unknown name gives the name.
   /// </summary>
   internal static class OdbcStrings
   {
      public static string ConnectionString_Server() => Res.Get(nameof(ConnectionString_Server));

      public static string ConnectionString_Server(string example) => Res.Build(nameof(ConnectionString_Server), example);
   }
}
