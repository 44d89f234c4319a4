using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[DebuggerNonUserCode]
public sealed partial class LocalizedStrings
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal LocalizedStrings()
    {
    }
}
