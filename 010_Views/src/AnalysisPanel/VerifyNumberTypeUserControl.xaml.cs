/*
 * Number-type verification editor whose behaviour comes entirely from VerificationEditorBase.
 */
using Morph.CSContracts.Actions.Verify;

namespace AnalysisPanel
{
    internal sealed class VerificationNumberEditor : VerificationEditorBase<VerificationNumberType>
    {
        public VerificationNumberEditor()
            : base()
        {
        }
    }
}
