/*
 * Describes a step that imports a SharePoint list through a SharePoint data connector, either as
 * the list's default view, as a named view or as a chosen set of columns. Mode is the switch the
 * members consult: it decides which of ViewTitle and ColumnTitles is validated, reported as
 * parameters or columns, written by Save and read back by ReadOverride, and how Description and
 * the generated documentation word the step. The connector and list title are handled in every
 * mode. Clone copies all six settings, including the view and column settings the current mode
 * ignores.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Import SharePoint list")]
    [HelpTopic("importsharepointlist")]
    [MiniHelp("Import a SharePoint list or its view.")]
    [ActionCategory("Import", "App/Cloud")]
    [ActionCapability(ActionCapability.ImportData)]
    [LogicOwner(CodeOwners.Eugene_Zaltezo)]
    public class ImportSharePointListAction : ActionBase, IActionWithDataConnector<SharePointDataConnector>
    {
        /// <summary>
        /// Holds the connector settings; validation, Description and SetDataConnectorReference all
        /// act on whichever instance this field currently holds.
        /// </summary>
        private DataConnectorDefinition _dcd = new DataConnectorDefinition();
        private TypifiedText _listTitle = new TypifiedText(TypifiedTextType.List);
        /// <summary>
        /// When true, CollectColumnNames adds a row id column name before any selected columns, and
        /// the documentation gets an extra paragraph.
        /// </summary>
        private bool _includeRowIdsColumn;
        /// <summary>
        /// ReadOverride assigns this and falls back to DefaultView when the attribute is absent.
        /// </summary>
        private ImportSharePointListMode _mode;
        /// <summary>
        /// Used only in SelectedView mode; in other modes it stays in memory but is neither
        /// validated nor saved.
        /// </summary>
        private TypifiedText _viewTitle = new TypifiedText(TypifiedTextType.List);
        /// <summary>
        /// Used only in SelectedColumns mode, where an empty collection fails validation.
        /// </summary>
        private StringCollection _columnTitles = new StringCollection();

        public ImportSharePointListAction() : base(1, 1)
        {
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                return _dcd;
            }
            set
            {
                _dcd = value;
            }
        }

        /// <summary>
        /// Delegates to the resolver on the current definition, so assigning a new
        /// DataConnectorDefinition later leaves the reference behind on the old object.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorReferenceResolver.SetDataConnectorReference(DataConnectorDefinition, name, isShared);
        }

        public DependencyKind DependencyKind
        {
            get
            {
                return DependencyKind.Inbound;
            }
        }

        public TypifiedText ListTitle
        {
            get
            {
                return _listTitle;
            }
            set
            {
                _listTitle = value;
            }
        }

        public bool IncludeRowIdsColumn
        {
            get
            {
                return _includeRowIdsColumn;
            }
            set
            {
                _includeRowIdsColumn = value;
            }
        }

        public ImportSharePointListMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
            }
        }

        public TypifiedText ViewTitle
        {
            get
            {
                return _viewTitle;
            }
            set
            {
                _viewTitle = value;
            }
        }

        public StringCollection ColumnTitles
        {
            get
            {
                return _columnTitles;
            }
            set
            {
                _columnTitles = value;
            }
        }

        /// <summary>
        /// The connector and list title are checked in every mode. SelectedView additionally
        /// validates the view title, SelectedColumns only checks that ColumnTitles is not empty,
        /// and DefaultView adds nothing.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, Strings.Key_96308615);
            ListTitle.ValidateProperties(res, Strings.Key_96496303, true, Module.Parameters, this.FirstInput);
            if (Mode == ImportSharePointListMode.SelectedView)
            {
                ViewTitle.ValidateProperties(res, Strings.Key_96530916, true, Module.Parameters, this.FirstInput);
            }
            else if (Mode == ImportSharePointListMode.SelectedColumns && !ColumnTitles.Any())
            {
                res.Add(Strings.Key_96317614);
            }
        }

        /// <summary>
        /// Returns null while properties are invalid. Otherwise it joins a mode-specific part, the
        /// list title and the connector description. For SelectedColumns the count picks the
        /// wording: one column uses a fixed singular text, while three columns give "3" followed by
        /// a plural suffix text. A Mode outside the three cases leaves that part empty.
        /// </summary>
        public override string Description
        {
            get
            {
                if (base.ArePropertiesValid)
                {
                    string s = string.Empty;
                    switch (Mode)
                    {
                        case ImportSharePointListMode.DefaultView:
                            s = Strings.Key_96533337;
                            break;
                        case ImportSharePointListMode.SelectedView:
                            s = Strings.Key_96534404 + ViewTitle.ToString(Strings.Key_96266636, Strings.Key_96302801);
                            break;
                        case ImportSharePointListMode.SelectedColumns:
                            s = ColumnTitles.Count == 1 ? Strings.Key_96534344 : ColumnTitles.Count + Strings.Key_96534458;
                            break;
                    }
                    return Strings.Key_96535350 + s + Strings.Key_96337219 + ListTitle.ToString(string.Empty, Strings.Key_96302801) + Strings.Key_96534471 + DataConnectorDefinition.Description;
                }
                return null;
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if (this.DataConnectorDefinition.ArePropertiesValid(Module.Parameters))
                {
                    return new InputOutputDescription(Strings.Key_96534504, DataConnectorDefinition.Description, true);
                }
                return new InputOutputDescription(Strings.Key_96534504, string.Empty, false);
            }
        }

        /// <summary>
        /// A view import adds no column names here; only the optional row id column and, in
        /// SelectedColumns mode, the chosen titles are added.
        /// </summary>
        public override void CollectColumnNames()
        {
            if (IncludeRowIdsColumn)
            {
                this.RefColumnNames.Add(Strings.Key_96534530);
            }
            if (Mode == ImportSharePointListMode.SelectedColumns)
            {
                CollectColumnNames(ColumnTitles);
            }
        }

        /// <summary>
        /// Column titles never report parameter names, so only the connector, the list title and,
        /// in SelectedView mode, the view title do.
        /// </summary>
        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
            ListTitle.CollectParameterNames(this.RefParameterNames);
            if (Mode == ImportSharePointListMode.SelectedView)
            {
                ViewTitle.CollectParameterNames(this.RefParameterNames);
            }
        }

        /// <summary>
        /// Reads into the existing child objects instead of creating new ones. The view or column
        /// element is read only for its own mode, so in other modes those fields keep whatever they
        /// held before the read.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element(Strings.Key_96268837));
            ListTitle.Read(data.Element(Strings.Key_96266016));
            IncludeRowIdsColumn = data.GetXAttributeBoolValue(Strings.Key_96534604, false);
            Mode = data.GetXAttributeEnumValue(Strings.Key_96268381, ImportSharePointListMode.DefaultView);
            if (Mode == ImportSharePointListMode.SelectedView)
            {
                ViewTitle.Read(data.Element(Strings.Key_96534566));
            }
            else if (Mode == ImportSharePointListMode.SelectedColumns)
            {
                ColumnTitles.Read(data.Element(Strings.Key_96534582));
            }
        }

        /// <summary>
        /// Uses the same keys as ReadOverride, and writes only the view or column element that
        /// matches Mode, so settings for the inactive mode are lost on a save and reload.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement x = base.Save(name);
            x.Add(DataConnectorDefinition.Save(Strings.Key_96268837));
            x.Add(ListTitle.Save(Strings.Key_96266016));
            x.Add(XmlUtil.CreateAttribute(Strings.Key_96534604, IncludeRowIdsColumn));
            x.Add(XmlUtil.CreateAttribute(Strings.Key_96268381, Mode));
            if (Mode == ImportSharePointListMode.SelectedView)
            {
                x.Add(ViewTitle.Save(Strings.Key_96534566));
            }
            else if (Mode == ImportSharePointListMode.SelectedColumns)
            {
                x.Add(ColumnTitles.Save(Strings.Key_96534582));
            }
            return x;
        }

        /// <summary>
        /// Calls Clone on each child object instead of sharing the same references with the copy.
        /// </summary>
        public override ActionBase Clone()
        {
            ImportSharePointListAction x = Clone<ImportSharePointListAction>();
            x.DataConnectorDefinition = DataConnectorDefinition.Clone();
            x.ListTitle = ListTitle.Clone();
            x.IncludeRowIdsColumn = IncludeRowIdsColumn;
            x.Mode = Mode;
            x.ViewTitle = ViewTitle.Clone();
            x.ColumnTitles = ColumnTitles.Clone();
            return x;
        }

        /// <summary>
        /// Builds the same mode-specific part as Description, but column counts go through
        /// QuantityString and the sentence ends with different separators. SelectedColumns mode
        /// then adds the columns as an unordered list, and a paragraph is added when row ids are
        /// included.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            string s = string.Empty;
            switch (Mode)
            {
                case ImportSharePointListMode.DefaultView:
                    s = Strings.Key_96533337;
                    break;
                case ImportSharePointListMode.SelectedView:
                    s = Strings.Key_96534404 + ViewTitle.ToString(Strings.Key_96266636, Strings.Key_96302801);
                    break;
                case ImportSharePointListMode.SelectedColumns:
                    s = ColumnTitles.QuantityString(Strings.Key_96289960) + Strings.Key_96534626;
                    break;
            }
            step.Description.AddText(Strings.Key_96535350 + s + Strings.Key_96337219 + ListTitle.ToString(string.Empty, Strings.Key_96302801) + Strings.Key_96271406 + DataConnectorDefinition.Description + Strings.Key_96262962, null);
            if (Mode == ImportSharePointListMode.SelectedColumns)
            {
                step.Items.Add(new List(ListType.Unordered, ColumnTitles.ToColumnNames()));
            }
            if (IncludeRowIdsColumn)
            {
                step.AddParagraph(Strings.Key_96534647);
            }
        }
    }
}
