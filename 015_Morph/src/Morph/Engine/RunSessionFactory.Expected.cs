using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine.Licensing.Types;

namespace Morph.Engine
{
    public static partial class RunSessionFactory
    {
        /// <summary>
        /// The pre-evaluation BuildRunSession makes before a full or up-to-action run: the bound model must verify
        /// (ModelServices.VerifyModel: no cyclical dependency between actions), else the session is not handed
        /// out and the verification errors are returned; then the model's parameters are evaluated (a value the
        /// run assigned wins, see Parameters.EvaluateParameter), so the actions read their results: their errors
        /// stop the creation, their warnings are the session's warnings. The features were granted before the
        /// session was built; nothing here grants or widens them.
        /// </summary>
        internal static FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>> evaluateOfExpectedResultCmd(
            LicenseFeatures features, Model model, RunSession.RunSession runSession, FSharpOption<ActionBase> upToAction)
        {
            Error[] errors = ModelServices.VerifyModel(model);
            if (errors.Length > 0)
            {
                return FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>.NewError(
                    new Tuple<Error[], Warning[]>(errors, Array.Empty<Warning>()));
            }
            var (parameterErrors, warnings) = Parameters.Evaluate(model);
            if (parameterErrors.Length > 0)
            {
                return FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>.NewError(
                    new Tuple<Error[], Warning[]>(parameterErrors, warnings));
            }
            return FSharpResult<Tuple<RunSession.RunSession, Warning[]>, Tuple<Error[], Warning[]>>.NewOk(
                new Tuple<RunSession.RunSession, Warning[]>(runSession, warnings));
        }
    }
}
