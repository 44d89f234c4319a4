using Morph.CSContracts.Util;

internal sealed partial class WorkspacePaths
{
    public static string ToRelativeNixPath(SourceBase source)
    {
        return NixBasedPathUtil.Combine(MorphMasks.SPOOLED_MASK, source.RelativeName());
    }

    public static string ToRelativeNixPath(FieldDescriptor2 fieldDescriptor)
    {
        return NixBasedPathUtil.Combine(MorphMasks.SPOOLED_MASK, fieldDescriptor.GetName());
    }
}
