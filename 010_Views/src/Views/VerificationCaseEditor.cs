namespace Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions.Verify;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.PdfReporting;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Parameters;
    using Morph.Properties;
    using Morph.Server.Sdk.Model;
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
