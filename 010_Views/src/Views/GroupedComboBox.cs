/*
 * Partial class constructor that only builds the combo box's interface from its markup.
 */
using Morph.CSContracts.Util;
using System.Diagnostics.CodeAnalysis;

namespace Views;

[ExcludeFromCodeCoverage]
public partial class GroupedComboBox
{
    public GroupedComboBox()
    {
        InitializeComponent();
    }
}
