/*
 * Finds brace-delimited parameter names in a template string by scanning it once with a shared
 * index, recording each name with the position of its first character. A '{' opens a candidate, a
 * '}' closes it, and a line break in between cancels it. CollectParamNamesFromText reduces those
 * pairs to a list of distinct names.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Morph.DataServices
{
    public static partial class ParameterTextTemplate
    {
        public static FSharpList<Tuple<int,string>> DetectParamNamesInText(string str)
        {
            var _p1 = str.Length;
            FSharpRef<int> index = new FSharpRef<int>(0);
            // -1 means no '{' is open; results are consed onto the front, so the list comes back
            // in reverse order of appearance.
            return  ScanParameterNames(str, _p1, index, -1, FSharpList<Tuple<int, string>>.Empty);
        }
        internal static FSharpList<Tuple<int,string>> ScanParameterNames(string str, int str_length, FSharpRef<int> index, int prm_startindex, FSharpList<Tuple<int,string>> acc)
        {
            while (true) {
                if (index.contents >= str_length) return acc;
                var ch = str[index.contents];
                switch (ch) {
                    case '{':
                        index.contents = index.contents + 1;
                        str = str;
                        str_length = str_length;
                        index = index;
                        // A later '{' restarts the candidate, so "{a{b}" yields only "b".
                        prm_startindex = index.contents;
                        continue;
                    case '}':
                        // Empty braces "{}" fail index > prm_startindex and are dropped, as is a
                        // '}' with no open '{'.
                        if (prm_startindex > 0 && index.contents > prm_startindex) {
                            var _loc1 = index.contents - prm_startindex;
                            var _loc2 = str.Substring(prm_startindex, _loc1);
                            index.contents = index.contents + 1;
                            str = str;
                            str_length = str_length;
                            index = index;
                            // Example: "Hi {name}!" records (4, "name"), where 4 is the index just
                            // after '{' and the substring runs up to the '}'.
                            acc = FSharpList<Tuple<int, string>>.Cons(new Tuple<int,string>(prm_startindex, _loc2), acc);
                            prm_startindex = -1;
                            continue;
                        } else {
                            index.contents = index.contents + 1;
                            str = str;
                            str_length = str_length;
                            index = index;
                            prm_startindex = -1;
                            acc = acc; continue;
                        }
                    default:
                        //detect eol
                        bool len_not_broken = false;
                        while (index.contents < str_length && 
                            str[index.contents] != '{' && str[index.contents] != '}') { 
                            // A carriage return or line feed inside an open candidate cancels it,
                            // so a name never spans lines.
                            if (str[index.contents] == '\r' || str[index.contents] == '\n') len_not_broken = true;
                            index.contents = index.contents + 1; 

                        }
                        if (len_not_broken) {
                            str = str;
                            str_length = str_length;
                            index = index;
                            prm_startindex = -1;
                        } else {
                            str = str;
                            str_length = str_length;
                            index = index;
                            prm_startindex = prm_startindex;
                        }
                        continue;
                }
        }
        }
        public static FSharpList<string> CollectParamNamesFromText(string str) {
            // Each pair goes through ParamNameSelector.Instance, and Distinct drops repeats,
            // keeping the first occurrence in the already reversed list.
            return ListModule.Distinct(ListModule.Map(ParamNameSelector.Instance, ParameterTextTemplate.DetectParamNamesInText(str)));
        }

        [Serializable]
        internal sealed partial class ParamNameSelector : FSharpFunc<Tuple<int, string>, string>
        {
            internal ParamNameSelector()
            {
            }
            internal static readonly ParamNameSelector Instance = new ParamNameSelector();
        }
    }
}
