/*
 * Specialises the generic verification condition editor for VerificationContentType and adds no
 * members.
 */
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Actions.Verify;

namespace Views
{
    internal sealed class VerificationContentPanel : VerificationConditionEditor4<VerificationContentType>
    {
        public VerificationContentPanel()
        {
        }
    }
}
