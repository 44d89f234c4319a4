using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows.Controls;

internal sealed class ReportObjectItem : ReportActionCommand
{
    public ReportObjectItem(ReportObject reportObject, ReportPage reportPage) : base(reportObject, reportPage)
    {
    }
    public override string Description
    {
        get
        {
            return $"{ResourceStrings.ResolveString(548437124)}{reportObject.DisplayName}{ResourceStrings.ResolveString(548436116)}{reportPage.Name}{ResourceStrings.ResolveString(548436259)}{reportPage.Module.DisplayName}";
        }
    }
}
