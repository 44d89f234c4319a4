using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Morph.Util;

namespace App.Controls;

/// <summary>
/// The name check of the launcher's list editors (command parameters, job parameters, string lists): after each entry
/// is checked on its own, no two entries may hold the same name; the first duplicate's control gets the focus and the
/// message names the duplicates. The check is the desktop's <see cref="DesktopValidationUtil.ValidateDuplicateNames"/>
/// (the same arguments: names, the control of a name, the names and name texts, what runs before the message).
/// </summary>
internal static class DuplicateNameValidator
{
    public static bool ValidateNoDuplicates(IEnumerable<string> names, Func<string, Control?> findControl, string namesText, string nameText, Action? onFailed)
        => DesktopValidationUtil.ValidateDuplicateNames(names, findControl, namesText, nameText, onFailed);

    public static bool ValidateValues(IEnumerable<string> values, Func<string, Control?> findControl, string namesText, string nameText, Action? onFailed)
        => ValidateNoDuplicates(values, findControl, namesText, nameText, onFailed);

    public static bool ValidateNames(IEnumerable<string> names, Func<string, Control?> findControl, string namesText, string nameText, Action? onFailed)
        => ValidateNoDuplicates(names, findControl, namesText, nameText, onFailed);
}
