/*
 * Specializes the verification condition panel for VerificationCase items and adds no members of
 * its own.
 */
using System.Windows.Shapes;
using Morph.CSContracts;
using Morph.CSContracts.Actions.Verify;
using Morph.CSContracts.Database;
using Morph.CSContracts.Util;
using Path = System.Windows.Shapes.Path;

namespace Views
{
    internal sealed class VerificationCaseItem: VerificationConditionPanel<VerificationCase>
    {
        
    }
}
