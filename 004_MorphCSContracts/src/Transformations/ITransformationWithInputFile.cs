/*
 * Marks a transformation whose input file definition can be read and replaced.
 */
namespace Morph.CSContracts.Transformations
{
    public interface ITransformationWithInputFile
    {
        InputFileDefinition InputFileDefinition { get; set; }
    }
}
