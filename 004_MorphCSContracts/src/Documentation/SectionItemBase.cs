/*
 * Abstract base for anything a section or subsection's Items can hold.
 */
namespace Morph.CSContracts.Documentation;

public abstract class SectionItemBase
{
    protected SectionItemBase()
    {
    }
}
