using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.Engine
{
  public static partial class Parameters
  {
    internal static FSharpList<EvaluatedParameterInfo> EvaluateParameterDependencies(IEnumerable<ParameterBase> parameters, Model model,
      FSharpList<ParameterBase> chain, ParameterBase p, string formula)
    {
      FSharpList<string> names = GetFormulaDependencies(model, formula).Item1;
      // Made up: a name outside the model's parameters is a warning (its message says it is ignored); a self or circular reference is an error.
      string[] warnings = ListModule.ToArray(ChooseRuleMessages(model.Parameters, FSharpList<ParameterBase>.Empty, p, names, FSharpList<ParameterBase>.Empty));
      FSharpList<string> known = ListModule.Filter(FSharpFunc<string, bool>.FromConverter(n => HasParameterNamed(model.Parameters, n)), names);
      ParameterError[] errors = ChooseRuleMessages(model.Parameters, chain, p, known, FSharpList<ParameterBase>.Empty)
        .Select(m => new ParameterError(m, m, p.Name, ParameterError.Source.Evaluation)).ToArray();
      FSharpList<EvaluatedParameterInfo> own = warnings.Length + errors.Length == 0 ? FSharpList<EvaluatedParameterInfo>.Empty
        : FSharpList<EvaluatedParameterInfo>.Cons(new EvaluatedParameterInfo(p, warnings, errors, null), FSharpList<EvaluatedParameterInfo>.Empty);
      if (errors.Length > 0)
      {
        return own;
      }

      return ListModule.Append(own, ListModule.Collect(
        FSharpFunc<ParameterBase, FSharpList<EvaluatedParameterInfo>>.FromConverter(d =>
          EvaluateParameterWithDependencies(parameters, model, d, FSharpList<ParameterBase>.Cons(d, chain))),
        ListModule.OfSeq(parameters.Where(d => names.Contains(d.Name)))));
    }
  }
}
