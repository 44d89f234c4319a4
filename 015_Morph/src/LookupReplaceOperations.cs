/*
 * Rewrites the text cells of a dataset's fields using a table of substring replacements read from
 * two columns of a second dataset. ExecuteLookupReplace reads the substring column through
 * CellContentFormatter, which rejects empty cells, and the replacement column through
 * ContentSelector. It then maps each chosen field with a SubstringReplacer via ReplaceInField. The
 * targets are either every field or the configured column names, and the latter are merged back
 * into the full field array. The result carries the new fields and any informational messages,
 * with no warnings.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;

using Morph.FSContracts;

using Morph.DataDrivers;

using Morph.DataServices;

using Morph.Engine;
using Morph.Engine.Types;

static class LookupReplaceOperations
{
    /// <summary>
    /// Builds a fresh SubstringReplacer for each field, so all fields share the same pair arrays
    /// and count. The mapped field is passed through lookupAction.InvolvedField before it is
    /// returned.
    /// </summary>
    internal static Field ReplaceInField(LookupReplaceAction lookupAction,int count,CancellationToken cancelToken,string[] oldValues,string[] newValues,Field field)
    {
        var cReplace=new SubstringReplacer(count,cancelToken,oldValues,newValues);
        return lookupAction.InvolvedField(FieldModule.map(cancelToken,true,cReplace,field));
    }
    internal static ActionResult ExecuteLookupReplace(EvaluationContext context,LookupReplaceAction lookupAction)
    {
        var action=lookupAction.Properties;
        var fs=action.Item2;
        var ds=lookupAction.Properties2;
        var count=ds.Item3;
        var dsFields=ds.Item2;
        var messages=new System.Collections.Generic.List<string>();
        var ctn=context.CancellationToken;
        // A zero count is not an error. A message is recorded and the loop in SubstringReplacer
        // runs zero times, so no text content changes.
        if(count==0){messages.Add(StringLookup.LookupString(-1667716410));}
        // Substrings are checked for emptiness because string.Replace throws on an empty old
        // value. Replacement values may be empty, which deletes the matches.
        var substrings=FieldModule.mapToArrayI<string>(new CellContentFormatter(ctn)
        ,
        DatasetModule.TrySelectField( lookupAction.SubstringsColumnName,dsFields));
        var replaces=FieldModule.mapToArray<string>(ContentSelector.Instance,ctn,DatasetModule.TrySelectField(lookupAction.ReplaceColumnName,dsFields));
        Field[] newFields;
        // Either branch leaves newFields covering the whole dataset. In this branch it is a
        // one-to-one rewrite of fs in the same order.
        if(lookupAction.ReplaceInAllColumns)
        {
            if(fs==null){
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            newFields=
            new Field[fs.Length];
            for(var i=0;i<newFields.Length;++i)
            {
                newFields[i]=LookupReplaceOperations.ReplaceInField(lookupAction,count,ctn,substrings,replaces,fs[i]);
            }
        }
        else if(lookupAction.ColumnNames.Count==0)
        {throw new Exception(StringLookup.LookupString(-1667716581));}
        else {
            // N.B.. Keep the order in which the user has configured the columns.
            // In this case it is relevant so for consistent looping.
            var cols=lookupAction.ColumnNames;
            var fieldsToReplaceIn=DatasetModule.TrySelectFields(cols,fs);

            if(fieldsToReplaceIn==null){
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            var replacedFields=
            new Field[fieldsToReplaceIn.Length];
            for(var i=0;i<replacedFields.Length;++i)
            {
                replacedFields[i]=LookupReplaceOperations.ReplaceInField(lookupAction,count,ctn,substrings,replaces,fieldsToReplaceIn[i]);
            }
            // Merges the rewritten subset back into fs so that untouched columns keep their
            // original fields.
            newFields=DatasetModule.ReplaceFieldsIn(fs,replacedFields);
        }
        var actionResult=new ActionResult
                         (newFields
                         ,messages.ToArray()
                         ,System.Array.Empty<Morph.CSContracts.Errors.Warning>()
                         ,null);
        return actionResult;
    }

    internal sealed class ContentSelector : FSharpFunc<Cell,string>
    {
        internal static readonly ContentSelector Instance=new ContentSelector();
        internal ContentSelector()
        {
        }
        public override string Invoke(Cell c)
        {
            return c.Content;
        }
    }

    /// <summary>
    /// Cell mapping applied to every cell of a target field. For each i below ReplacementCount,
    /// OldValues[i] is replaced by NewValues[i].
    /// </summary>
    internal sealed class SubstringReplacer : FSharpFunc<Cell,Cell>
    {
        public int ReplacementCount;
        public CancellationToken CancelToken;
        public string[] OldValues;
        public string[] NewValues;
        internal SubstringReplacer(int replacementCount,CancellationToken cancelToken,string[] oldValues,string[] newValues)
        {
            ReplacementCount=replacementCount;
            CancelToken=cancelToken;
            OldValues=oldValues;
            NewValues=newValues;
        }
        public override Cell Invoke(Cell c)
        {
            // Only tag 3, the Text case, is rewritten. Other cells and empty text come back as the
            // same instance.
            if(c.Tag==3)
            {
                var t=((Cell.Text)c).Item
                ;if(t.Length>0)
                {
                    var tt=((Cell.Text)c).Item;
                    var ctanu=ReplacementCount;
                    // Pairs apply in row order to the running result, so later pairs see earlier
                    // output. With pairs ("a","b") then ("b","c"), "a" becomes "b" and then "c".
                    for(int i=0;i<ctanu;++i)
                    {
                        // Cancellation is checked before each pair, so a long lookup table can be
                        // stopped between replacements.
                        CancelToken.ThrowIfCancellationRequested();
                        tt=tt.Replace(OldValues[i],NewValues[i]);
                    }
                    return Cell.NewText(tt);
                }
            }
            return c;
        }
    }

    /// <summary>
    /// Two-argument closure taking the row index and the cell, used by the indexed mapping of the
    /// substrings column.
    /// </summary>
    internal sealed class CellContentFormatter : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int,Cell,string>
    {
        public CancellationToken CancelToken;
        internal CellContentFormatter(CancellationToken cancelToken)
        {
            CancelToken=cancelToken;
        }
        public override string Invoke(int x,Cell c)
        {
            CancelToken.ThrowIfCancellationRequested();
            var s=c.Content;
            if(s.Length==0){
                // The index is shifted by one so the error message reports a 1-based row; for
                // example, index 0 is reported as 1.
                var i=x+1; var m=PrintfModule.PrintFormatToStringThen<FSharpFunc<int,string>>(new PrintfFormat<FSharpFunc<int,string>,Unit,string,string,int>(StringLookup.LookupString(-1667716460))).Invoke(i);
                throw new Exception(m);
            }
            else {return s;}
        }
    }
}
