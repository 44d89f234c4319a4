/*
 * Partial class constructor that builds the indicator's interface from its markup.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System.Windows;

namespace Views;

public partial class BarIndicator
{
    public BarIndicator()
    {
        InitializeComponent();
    }
}
