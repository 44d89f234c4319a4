/*
 * Chooses whether an annotation condition matches by contained text or by existence.
 */
namespace Morph.CSContracts.FindActions
{
    public enum AnnotationConditionType
    {
        Contains = 0,
        Exists
    }
}
