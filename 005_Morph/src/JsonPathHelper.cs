/// <summary>
/// Экранирование, объединение и разбор имён объектов в виде JSON-путей.
/// </summary>
internal static class JsonPathHelper
{
  /// <summary>
  /// Экранирует имя, если оно пустое, содержит пробелы по краям или специальные символы.
  /// </summary>
  /// <param name="tName">Проверяемое имя.</param>
  /// <returns>Новое значение.</returns>
  public static string Escape(string tName)
  {
    char[] syms = new char[] { '.', '[', ']', ' ' };
    // A name is escaped when it is empty, has leading or trailing whitespace, or contains a dot, a
    // bracket or a space.
    if (tName == string.Empty || tName.Trim () != tName || tName.IndexOfAny (syms) >= 0)
    {
      // Inner quotes are replaced before wrapping so that the added quotes stay unambiguous.
      if (tName.IndexOf ('\'') >= 0)
        tName = tName.Replace (StringResolver.Lookup (-1523336489), StringResolver.Lookup (-1523385275));

      tName = Morph.CSContracts.Util.StringUtil.InBrackets (Morph.CSContracts.Util.StringUtil.InQuotes (tName));
    }

    return tName;
  }

  /// <summary>
  /// Возвращает не экранированное значение.
  /// </summary>
  /// <param name="value">Имя.</param>
  /// <returns>Новое значение.</returns>
  public static string Unescape(string value)
  {
    if (value.Length == 0)
      return value;

    if (value[0] != '[')
      return value;

    // Assumes the escaped form is a bracket plus a quote on each side, so two characters are
    // dropped from each end; a value that starts with '[' but is shorter than 4 characters throws.
    value = value.Substring (2, value.Length - 4);
    return value.Replace (StringResolver.Lookup (-1523385275), StringResolver.Lookup (-1523336489));
  }

  /// <summary>
  /// Объединяет два пути в одно целое.
  /// </summary>
  /// <param name="path">Первый путь.</param>
  /// <param name="path2">Второй путь.</param>
  /// <param name="doEncodeObjectName">Экранировать ли второй путь.</param>
  /// <returns>Объединенный путь.</returns>
  public static string Join(string path, string path2, bool doEncodeObjectName)
  {
    if (doEncodeObjectName)
      path2 = Escape (path2);

    // An empty first path means path2 is returned on its own, with no leading separator.
    if (path != string.Empty)
      path2 = path + StringResolver.Lookup (-1523345965) + path2;

    return path2;
  }

  /// <summary>
  /// Возвращает относительный путь.  
  /// path1 == test.dbo.table2    
  /// path2 == test.dbo.table2.column1   
  /// return column1
  /// </summary>
  /// <param name="docPath1">path1 == test.dbo.table2.</param>
  /// <param name="path2">path2 == test.dbo.table2.column1.</param>
  /// <returns>Относительный путь.</returns>
  public static string RelativeTo(string docPath1, string path2)
  {
    // The check is on text only: with the prefix "A", the path "AB" passes and gives "B".
    if (!path2.StartsWith (docPath1))
      throw new System.ArgumentException (StringResolver.Lookup (-1523434754), StringResolver.Lookup (-1523434792));

    if (docPath1 == path2)
      return string.Empty;

    string result = path2.Substring (docPath1.Length);
    if (result.StartsWith (StringResolver.Lookup (-1523345965)))
      result = result.Substring (1);

    return result;
  }

  /// <summary>
  /// Возвращает часть имени объекта до первого разделителя.
  /// </summary>
  /// <param name="objectName">Имя объекта.</param>
  /// <returns>Искомый объект.</returns>
  public static string GetRootSegment(string objectName)
  {
    if (objectName == null)
      throw new System.ArgumentNullException (nameof (objectName));

    if (objectName == string.Empty)
      return string.Empty;

    if (objectName.StartsWith (StringResolver.Lookup (-1523434308)))
      return StringResolver.Lookup (-1523434308);

    int indFirstDot = Morph.DataServices.JsonHelper.getFirstNonEscapedDotIndex (objectName, 0);
    int indOfCOS = objectName.IndexOf (StringResolver.Lookup (-1523434308));
    if (indFirstDot < 0 && indOfCOS < 0)
      return objectName;

    // Only positive indexes count here, so a match at position 0 falls through to the checks
    // below.
    if (indFirstDot > 0 && indOfCOS > 0)
      return objectName.Remove (System.Math.Min (indFirstDot, indOfCOS));

    if (indFirstDot < 0)
      return objectName.Remove (indOfCOS);

    return objectName.Remove (indFirstDot);
  }

  /// <summary>
  /// Проверяет, является ли candidate дочерним путём для prefix.  
  /// prefix = "A", candidate = "A.B" => true  
  /// prefix = "A", candidate = "A[0]" => true  
  /// prefix = "A", candidate = "AB" => false  
  /// </summary>
  /// <param name="prefix">Родительский путь.</param>
  /// <param name="candidate">Проверяемый путь.</param>
  /// <returns>True или false, как описано выше.</returns>
  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public static bool IsChildPath(string prefix, string candidate)
  {
    int num = prefix.Length;
    // An empty prefix accepts any non-empty path that does not start with '$'.
    return candidate.StartsWith (prefix) && 
     candidate.Length > num && 
     ( candidate[num] == '.' || candidate[num] == '[' || 
       prefix == string.Empty && !(candidate[0] == '$') 
     );
  }

  /// <summary>
  /// Выполняет выборку дочерних путей из перечисления по переданному шаблону.
  /// </summary>
  /// <param name="qualifiedObjectName">Шаблон, по которому осуществляется выборка объектов.</param>
  /// <param name="values">Перечисление объектов.</param>
  /// <returns>Перечисление отобранных объектов.</returns>
  public static System.Collections.Generic.List<string> FilterChildren(string qualifiedObjectName, System.Collections.Generic.List<string> values)
  {
    System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string> ();
    for (int i = 0; i < values.Count; i++)
    {
      if (IsChildPath(qualifiedObjectName, values[i]))
        result.Add (values[i]);
    }

    return result;
  }

  /// <summary>
  /// Конвертирует значение.  
  /// Если имя объекта не начинается с $, но начинается с [,  
  /// то новое значение, которое возвращается, начинается с $, однако значение начинающееся с $ возвращается без изменений.
  /// </summary>
  /// <param name="objectName">Старое имя объекта.</param>
  /// <returns>Значение.</returns>
  public static string PrefixRoot(string objectName)
  {
    if (objectName == null)
      throw new System.ArgumentNullException (StringResolver.Lookup (-1523434801));

    objectName = objectName.Trim ();
    // An empty or all-whitespace name maps to the root string.
    if (objectName.Length == 0)
      return StringResolver.Lookup (-1523375472);

    if (objectName[0] == '$')
      return objectName;

    if (objectName[0] == '[')
      return StringResolver.Lookup (-1523375472) + objectName;

    return StringResolver.Lookup (-1523434814) + objectName;
  }

  /// <summary>
  /// Конвертирует значение.  
  /// Если имя объекта начинается с $, то убирает этот префикс  
  /// (вместе со следующей за ним точкой, если после точки не идёт [).  
  /// </summary>
  /// <param name="objectName">Старое имя объекта.</param>
  /// <returns>Значение.</returns>
  public static string StripRoot(string objectName)
  {
    if (objectName == null)
      throw new System.ArgumentNullException (StringResolver.Lookup (-1523434821));

    objectName = objectName.Trim ();
    if (objectName.Length == 0)
      return objectName;

    if (objectName[0] != '$')
      return objectName;

    if (objectName.Length > 1 && objectName[1] == '.')
    {
      // With "$.[x]" only the '$' is removed, leaving ".[x]", so the bracket part stays attached.
      if (objectName.Length > 2 && objectName[2] == '[')
        return objectName.Substring (1);

      return objectName.Substring (2);
    }

    return objectName.Substring (1);
  }
}
