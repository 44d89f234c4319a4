using System;
using Microsoft.FSharp.Core;

namespace Morph.DataServices
{
    public static partial class ParameterTextTemplate
    {
        internal sealed partial class ParamNameSelector : FSharpFunc<Tuple<int, string>, string>
        {
            /// <summary>
            /// A detected parameter is (start index, name); only the name is kept.
            /// </summary>
            public override string Invoke(Tuple<int, string> found) => found.Item2;
        }
    }
}
