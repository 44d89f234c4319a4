/*
 * String codes for monthly schedule bases, each equal to its own name.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.Types;

public static class MonthlyScheduleBy
{
    public const string DaysOfMonth = nameof(DaysOfMonth);
    public const string DaysOfWeek = nameof(DaysOfWeek);
}
