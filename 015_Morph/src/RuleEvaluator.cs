/*
 * Builds one column from an ordered list of if/then rules. ApplyRuleAction turns each rule into a
 * pair of lazily parsed formulas, chooses a fallback formula from the action's no-match option,
 * and fills the rows in parallel through EvaluateRuleChain, which returns the then-result of the
 * first rule whose condition holds. Parse warnings from the lazy formulas collect in one locked
 * list, and the column is appended or replaces the named field.
 */
using System;

static class RuleEvaluator 
{
    internal static bool EvaluateCondition(Morph.FSContracts.Dataset ds, int rowNo, Morph.DataServices.Expressions.Formula formula)
    {
        Morph.FSContracts.Cell c = formula.Execute(rowNo, ds);
        // Only a Boolean cell holding true counts as a match; any other cell kind is treated as
        // false rather than raising an error.
        return c is Morph.FSContracts.Cell.Boolean && ((Morph.FSContracts.Cell.Boolean)c).Item;
    }


    /// <summary>
    /// For rules [(A,X),(B,Y)] with A false and B true, the row gets Y; with both false it gets
    /// lastThen. Formulas are forced only when reached, so later rules stay unparsed while earlier
    /// ones match.
    /// </summary>
    internal static Morph.FSContracts.Cell EvaluateRuleChain(Morph.FSContracts.Dataset ds, Lazy<Morph.DataServices.Expressions.Formula> lastThen, int rowNo, Microsoft.FSharp.Collections.FSharpList<Tuple<Lazy<Morph.DataServices.Expressions.Formula>, Lazy<Morph.DataServices.Expressions.Formula>>> rules)
    {
        // An empty F# list has a null TailOrNull, so an empty rule list skips the loop and reaches
        // the throw.
        while (rules.TailOrNull != null)
        {
            var rs = rules;
            // The node is the last rule when its tail is the empty list; a failed condition there
            // falls back to lastThen instead of advancing.
            if (rs.TailOrNull.TailOrNull == null)
            {
                var lastIf = rs.HeadOrDefault.Item1;
                var lastIfExp = lastIf.Value;
                if (EvaluateCondition(ds, rowNo, lastIfExp))
                {

                    var thenLazy = rs.HeadOrDefault.Item2;
                    var thenFormula = thenLazy.Value;
                    return thenFormula.Execute(rowNo, ds);
                }
                else
                {
                    var noMatchFormula = lastThen.Value;
                    return noMatchFormula.Execute(rowNo, ds);
                }
            }
            else
            {
                var rest = rs.TailOrNull;
                
                var thenLazy = rs.HeadOrDefault.Item2;
                
                 var ifLazy = rs.HeadOrDefault.Item1;
                 var ifFormula = ifLazy.Value;

                // The then formula is forced only after its condition holds.
                if (EvaluateCondition(ds, rowNo, ifFormula))
                {
                  
                    return thenLazy.Value.Execute(rowNo, ds);
                }
                else
                {
                    // Advances to the next rule with ds, lastThen and rowNo unchanged, so the loop
                    // acts as a tail call over the rest of the list.
                    var ds2 = ds;
                    var lt2 = lastThen;
                    var rwN2 = rowNo;
                    rules = rest;
                    rowNo = rwN2;
                    lastThen = lt2;
                    ds = ds2;
                }

            }

        }


        // Reached only for an empty rule list, since every non-empty list returns from inside the
        // loop.
        throw new Exception(Morph.Engine.Configuration.Skins.MassEval_NoRuleMatch);
    }

    internal static Morph.Engine.Types.ActionResult ApplyRuleAction(Morph.Engine.EvaluationContext evCtx, Morph.CSContracts.Actions.RuleAction action)
    {

        var tup = action.Properties;
        Morph.FSContracts.Dataset ds = tup.Item1;
        Morph.FSContracts.Field[] flds = tup.Item2;

       
        // Lazy factories below may first run on different threads during the parallel fill, hence
        // the lock around each AddRange.
        var css_warnings = new System.Collections.Generic.List<string>();
        var model = evCtx.Model;
        var ct = evCtx.CancellationToken;

        Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.Actions.Rule, Tuple<Lazy<Morph.DataServices.Expressions.Formula>, Lazy<Morph.DataServices.Expressions.Formula>>> mapper =
            Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.Actions.Rule, Tuple<Lazy<Morph.DataServices.Expressions.Formula>, Lazy<Morph.DataServices.Expressions.Formula>>>.FromConverter((csc_rule) =>
        {
            // The default Lazy mode runs the factory once even when many rows ask together, so
            // each formula's warnings are added once.
            Lazy<Morph.DataServices.Expressions.Formula> fIf = new Lazy<Morph.DataServices.Expressions.Formula>(() =>
            {
                var tuple = Morph.Engine.Expressions.Formula.parseWithWarnings(action, ds, model, csc_rule.If);
                string[] warnings = tuple.Item2;
                Morph.DataServices.Expressions.Formula exp = tuple.Item1;
                lock (css_warnings)
                {
                    css_warnings.AddRange(warnings);
                }
                return exp;
            });

            Lazy<Morph.DataServices.Expressions.Formula> fThen = new Lazy<Morph.DataServices.Expressions.Formula>(() =>
            {
                // The then side uses ExpressionCompiler.ParseFormula, while the condition uses
                // parseWithWarnings.
                var tuple = ExpressionCompiler.ParseFormula(action, ds, model, csc_rule.Then);
                string[] warnings = tuple.Item2;
                Morph.DataServices.Expressions.Formula exp = tuple.Item1;
                lock (css_warnings)
                {
                    css_warnings.AddRange(warnings);
                }
                return exp;
            });


            Tuple<Lazy<Morph.DataServices.Expressions.Formula>, Lazy<Morph.DataServices.Expressions.Formula>> ifthenTup =  
                new Tuple<Lazy<Morph.DataServices.Expressions.Formula>, Lazy<Morph.DataServices.Expressions.Formula>>( fIf,fThen);
            return ifthenTup;
        });
       
            

        var ruleCollection = action.Rules;
        // Map only wraps each rule in two unparsed Lazy values; the list keeps the action's rule
        // order, which decides which rule wins.
        var mappedRules = Microsoft.FSharp.Collections.SeqModule.Map(mapper, ruleCollection);
        var rules = Microsoft.FSharp.Collections.SeqModule.ToList(mappedRules);
        

        Lazy<Morph.DataServices.Expressions.Formula> lastThen =  
            new Lazy<Morph.DataServices.Expressions.Formula>(() =>
            {
                if (action.NoMatchOption == Morph.CSContracts.NoMatchOption.KeepOriginal)
                {
                    // This throw happens only when some row matches no rule, since only then is
                    // this factory run.
                    if (action.AddReplaceColumn.IsNewColumn)
                        throw new Exception(Morph.Engine.Configuration.Skins.MassEval_NoMatchRetainOnNewCol);
                    return Morph.Engine.Expressions.Formula.fromColumnName(action, ds, model,action.AddReplaceColumn.ColumnName);
                }
                else if (action.NoMatchOption == Morph.CSContracts.NoMatchOption.MakeEmpty)
                    return Morph.DataServices.Expressions.FormulaModule.fromCell(Morph.FSContracts.Cell.Nothing);
                else if (action.NoMatchOption == Morph.CSContracts.NoMatchOption.UseDefault)
                {
                    var tup2= ExpressionCompiler.ParseFormula(action, ds, model, action.DefaultValue);
                    var formula = tup2.Item1;
                    string[] warnings = tup2.Item2;
                    lock (css_warnings)
                    {
                        css_warnings.AddRange(warnings);
                    }
                    return formula;
                }
                else
                {
                    // Any other option yields an empty cell, as MakeEmpty does.
                    return Morph.DataServices.Expressions.FormulaModule.fromCell(Morph.FSContracts.Cell.Nothing);
                }

            });

        string colName = action.AddReplaceColumn.ColumnName;
        Microsoft.FSharp.Core.FSharpFunc<int, Morph.FSContracts.Cell> cellV = Microsoft.FSharp.Core.FSharpFunc<int, Morph.FSContracts.Cell>.FromConverter((rowNo) =>
        {
            // Checked once per row, so cancellation stops the fill between rows.
            ct.ThrowIfCancellationRequested();
            return EvaluateRuleChain(ds, lastThen, rowNo, rules);
        });

        // One cell per index from 0 to ds.Length - 1; on an empty dataset no formula is ever
        // parsed.
        var comp = new Morph.FSContracts.UncompressedColumn(Microsoft.FSharp.Collections.ArrayModule.Parallel.Initialize(ds.Length, cellV));
        var ooops = Morph.Engine.Types.Warnings.getCalculateErrorsWarning(action, comp, colName);
        if (ooops != null)
        {
            var ccoops = ooops;
            // No lock needed: the parallel fill has finished, so no factory is still writing.
            css_warnings.Add(ccoops.Value);
        }

        Morph.FSContracts.Field[] newFields;
        if (action.AddReplaceColumn.IsNewColumn)
        {

         var newField= action.NewField(colName, comp, null, null,null);
            newFields = Morph.DataServices.DatasetModule.AppendField(newField, flds);
        }
        else
        {
            // A replaced column keeps the MetaColumn of the existing field with that name.
            Morph.FSContracts.Field found = Morph.DataServices.DatasetModule.TrySelectField(colName, flds);
            var newField = action.InvolvedField(action.AddReplaceColumn.ColumnName,  comp, found.MetaColumn);
            newFields = Morph.DataServices.DatasetModule.ReplaceField(newField, flds);
        }
           
        // The second warning collection is always empty here.
        return new Morph.Engine.Types.ActionResult(newFields, css_warnings.ToArray(), new Morph.CSContracts.Errors.Warning[0],null);
    }

}
