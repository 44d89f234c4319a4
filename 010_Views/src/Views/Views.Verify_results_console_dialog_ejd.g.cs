namespace Views
{
    using Morph.Azure.Components.Utils;
    using Morph.Azure.Conversction.Graph.Client.Auth;
    using Morph.Azure.Conversction.Graph.Client.Components;
    using Morph.Azure.Conversction.Graph.Client.View.People;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions.Check;
    using Morph.CSContracts.Actions.Compare;
    using Morph.CSContracts.Actions.Db;
    using Morph.CSContracts.Actions.Match;
    using Morph.CSContracts.Actions.PivotTable;
    using Morph.CSContracts.Actions.Properties;
    using Morph.CSContracts.Actions.Split;
    using Morph.CSContracts.Actions.Validate;
    using Morph.CSContracts.Actions.Verify;
    using Morph.CSContracts.Formats;
    using Morph.CSContracts.FtpSettings;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.PdfReporting;
    using Morph.CSContracts.ResultsViewers;
    using Morph.CSContracts.Util;
    using Morph.CSContracts.Util.Xml;
    using Morph.CSContracts.Util.XmlParsing;
    using Morph.Engine.ActionPart.InputFeatures.Common.Util;
    using Morph.FSContracts;
    using Morph.Global;
    using Morph.Parameters;
    using Morph.PGP;
    using Morph.PGP.KeyControls;
    using Morph.Properties;
    using Morph.Server.Sdk.Model;
    using Morph.Wpf.Common.Controls;
    using Morph.Wpf.Common.Utils;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Resources;
    
    
    internal sealed class VerificationCaseEditor : VerificationConditionEditor4<Morph.CSContracts.Actions.Verify.VerificationCase>
    {
        
        /// <summary>
        /// VerificationCaseEditor constructor
        /// </summary>
        public VerificationCaseEditor()
        {
        }
    }
}
