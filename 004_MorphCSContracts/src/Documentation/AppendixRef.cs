namespace Morph.CSContracts.Documentation;

/// <summary>
/// A reference to an <see cref="Appendix"/> element of the Appendices section of the documentation.
/// 
/// Prints the link to the appendix if an appendix object is provided.
/// </summary>
public class AppendixRef : ParagraphItemBase
{
    public AppendixRef(Appendix appendix)
    {
        Appendix = appendix;
        // Text is captured once here, so if the appendix is renumbered later the shown text keeps
        // the old title while LinkTarget follows the new number.
        Text = appendix.Title;
    }

    Appendix? _appendix;
    public Appendix? Appendix
    {
        get { return _appendix; }
        set { _appendix = value; }
    }

    public override string LinkTarget 
    {
        get
        {
            if (Appendix == null)
                return string.Empty;
            return Appendix.LinkName;
        }
        set
        {
            // do not allow externals to set the link target,
            // rely on the referenced Appendix object
        }
    }
}
