/*
 * First day of the week: Sunday, value 0, or Monday, value 1.
 */
namespace Morph.CSContracts
{
    public enum WeekStartDay
    {
        Sunday = 0,
        Monday = 1
    }
}
