/*
 * Configures one catalog operation chosen from eighteen command objects, and forwards validation,
 * description, name collection, XML persistence and documentation to whichever one is active. The
 * constructor builds one command of each kind, each owned by the action. The CommandType setter
 * then points the Command property at the matching instance, so CommandType is the one switch that
 * keeps the two in step. Reading restores the type before the command's own data, and saving
 * writes only the active command. The five listing and getting kinds report no side effects and an
 * inbound dependency; the thirteen other mapped kinds report side effects and a command
 * dependency.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Workflow action whose behavior depends on CommandType. The attributes supply its display
    /// name, help topic, short help text, category and target system, and the two interfaces add
    /// the path-dependency and command-switching members.
    /// </summary>
    [DisplayName("Catalog command")]
    [HelpTopic("catalogcommand")]
    [MiniHelp("Execute a Catalog command.")]
    [ActionCategory("Workflow", new[] { "App/Cloud" })]
    [SystemAttribute(new[] { KnownSystem.TordaNixServer })]
    public class CatalogCommandAction : ActionBase, IActionWithPathDependencies, IActionWithCommands
    {
        // Selected command kind; change it through CommandType so that _Command follows it.
        private CatalogCommandActionType _CommandType;
        // Active command that validation, description, persistence and documentation delegate to;
        // the CommandType setter points it at one of the per-kind instances below.
        private CatalogCommandBase _Command;
        // One instance per command kind, created in the constructor and replaced only in Clone, so
        // each kind keeps its own settings in memory while the user switches between kinds; only
        // the active one is saved, though.
        private CatalogCommandListItems _CommandListItems;
        private CatalogCommandListDirectories _CommandListDirectories;
        private CatalogCommandAddOrUpdateFields _CommandAddOrUpdateFields;
        private CatalogCommandUpdateAssetDescription _CommandUpdateAssetDescription;
        private CatalogCommandListFields _CommandListFields;
        private CatalogCommandDeleteFields _CommandDeleteFields;
        private CatalogCommandDeleteItem _CommandDeleteItem;
        private CatalogCommandMoveItem _CommandMoveItem;
        private CatalogCommandRenameItem _CommandRenameItem;
        private CatalogCommandCreateDirectory _CommandCreateDirectory;
        private CatalogCommandDeleteDirectory _CommandDeleteDirectory;
        private CatalogCommandMoveDirectory _CommandMoveDirectory;
        private CatalogCommandRenameDirectory _CommandRenameDirectory;
        private CatalogCommandSetMetricValue _CommandSetMetricValue;
        private CatalogCommandGetMetricValue _CommandGetMetricValue;
        private CatalogCommandIncrementMetric _CommandIncrementMetric;
        private CatalogCommandSetStateValue _CommandSetStateValue;
        private CatalogCommandGetStateValue _CommandGetStateValue;

        // Each command receives this action as its owner when it is created.
        public CatalogCommandAction() : base( 1, 1 )
        {
            this.SetCommandListItems( new CatalogCommandListItems( this ) );
            this.SetCommandListDirectories( new CatalogCommandListDirectories( this ) );
            this.SetCommandAddOrUpdateFields( new CatalogCommandAddOrUpdateFields( this ) );
            this.SetCommandUpdateAssetDescription( new CatalogCommandUpdateAssetDescription( this ) );
            this.SetCommandDeleteFields( new CatalogCommandDeleteFields( this ) );
            this.SetCommandListFields( new CatalogCommandListFields( this ) );
            this.SetCommandDeleteItem( new CatalogCommandDeleteItem( this ) );
            this.SetCommandMoveItem( new CatalogCommandMoveItem( this ) );
            this.SetCommandRenameItem( new CatalogCommandRenameItem( this ) );
            this.SetCommandCreateDirectory( new CatalogCommandCreateDirectory( this ) );
            this.SetCommandDeleteDirectory( new CatalogCommandDeleteDirectory( this ) );
            this.SetCommandMoveDirectory( new CatalogCommandMoveDirectory( this ) );
            this.SetCommandRenameDirectory( new CatalogCommandRenameDirectory( this ) );
            this.SetCommandSetMetricValue( new CatalogCommandSetMetricValue( this ) );
            this.SetCommandGetMetricValue( new CatalogCommandGetMetricValue( this ) );
            this.SetCommandIncrementMetric( new CatalogCommandIncrementMetric( this ) );
            this.SetCommandSetStateValue( new CatalogCommandSetStateValue( this ) );
            this.SetCommandGetStateValue( new CatalogCommandGetStateValue( this ) );
            // Must stay after every setter above, because the CommandType setter copies one of the
            // per-kind properties into Command and would otherwise store null; ListItems is the
            // default selection.
            this.CommandType = CatalogCommandActionType.ListItems;
        }

        // Assigning Command directly does not update CommandType, so CausesSideEffects and
        // DependencyKind keep reporting the previous kind; use CommandType or SetCommand to switch
        // kinds.
        public CatalogCommandBase Command
        {
            get => this._Command;
            set => this._Command = value;
        }
        // Each kind has a read-only public property and a private setter; the setters are called
        // only from the constructor and from Clone, which installs the clone's own copies.
        public CatalogCommandListItems CommandListItems => this._CommandListItems;
        private void SetCommandListItems(CatalogCommandListItems value)
        {
            this._CommandListItems = value;
        }
        public CatalogCommandListDirectories CommandListDirectories => this._CommandListDirectories;
        private void SetCommandListDirectories(CatalogCommandListDirectories value)
        {
            this._CommandListDirectories = value;
        }
        public CatalogCommandAddOrUpdateFields CommandAddOrUpdateFields => this._CommandAddOrUpdateFields;
        private void SetCommandAddOrUpdateFields(CatalogCommandAddOrUpdateFields value)
        {
            this._CommandAddOrUpdateFields = value;
        }
        public CatalogCommandUpdateAssetDescription CommandUpdateAssetDescription => this._CommandUpdateAssetDescription;
        private void SetCommandUpdateAssetDescription(CatalogCommandUpdateAssetDescription value)
        {
            this._CommandUpdateAssetDescription = value;
        }
        public CatalogCommandListFields CommandListFields => this._CommandListFields;
        private void SetCommandListFields(CatalogCommandListFields value)
        {
            this._CommandListFields = value;
        }
        public CatalogCommandDeleteFields CommandDeleteFields => this._CommandDeleteFields;
        private void SetCommandDeleteFields(CatalogCommandDeleteFields value)
        {
            this._CommandDeleteFields = value;
        }
        public CatalogCommandDeleteItem CommandDeleteItem => this._CommandDeleteItem;
        private void SetCommandDeleteItem(CatalogCommandDeleteItem value)
        {
            this._CommandDeleteItem = value;
        }
        public CatalogCommandMoveItem CommandMoveItem => this._CommandMoveItem;
        private void SetCommandMoveItem(CatalogCommandMoveItem value)
        {
            this._CommandMoveItem = value;
        }
        public CatalogCommandRenameItem CommandRenameItem => this._CommandRenameItem;
        private void SetCommandRenameItem(CatalogCommandRenameItem value)
        {
            this._CommandRenameItem = value;
        }
        public CatalogCommandCreateDirectory CommandCreateDirectory => this._CommandCreateDirectory;
        private void SetCommandCreateDirectory(CatalogCommandCreateDirectory value)
        {
            this._CommandCreateDirectory = value;
        }
        public CatalogCommandDeleteDirectory CommandDeleteDirectory => this._CommandDeleteDirectory;
        private void SetCommandDeleteDirectory(CatalogCommandDeleteDirectory value)
        {
            this._CommandDeleteDirectory = value;
        }
        public CatalogCommandMoveDirectory CommandMoveDirectory => this._CommandMoveDirectory;
        private void SetCommandMoveDirectory(CatalogCommandMoveDirectory value)
        {
            this._CommandMoveDirectory = value;
        }
        public CatalogCommandRenameDirectory CommandRenameDirectory => this._CommandRenameDirectory;
        private void SetCommandRenameDirectory(CatalogCommandRenameDirectory value)
        {
            this._CommandRenameDirectory = value;
        }
        public CatalogCommandSetMetricValue CommandSetMetricValue => this._CommandSetMetricValue;
        private void SetCommandSetMetricValue(CatalogCommandSetMetricValue value)
        {
            this._CommandSetMetricValue = value;
        }
        public CatalogCommandGetMetricValue CommandGetMetricValue => this._CommandGetMetricValue;
        private void SetCommandGetMetricValue(CatalogCommandGetMetricValue value)
        {
            this._CommandGetMetricValue = value;
        }
        public CatalogCommandIncrementMetric CommandIncrementMetric => this._CommandIncrementMetric;
        private void SetCommandIncrementMetric(CatalogCommandIncrementMetric value)
        {
            this._CommandIncrementMetric = value;
        }
        public CatalogCommandSetStateValue CommandSetStateValue => this._CommandSetStateValue;
        private void SetCommandSetStateValue(CatalogCommandSetStateValue value)
        {
            this._CommandSetStateValue = value;
        }
        public CatalogCommandGetStateValue CommandGetStateValue => this._CommandGetStateValue;
        private void SetCommandGetStateValue(CatalogCommandGetStateValue value)
        {
            this._CommandGetStateValue = value;
        }


        // Listing and getting commands only read from the catalog, so they report no side effects;
        // every write command, and any value the switch does not name, reports true.
        public override bool CausesSideEffects
        {
            get
            {
                switch( this.CommandType )
                {
                    case CatalogCommandActionType.ListItems:
                    case CatalogCommandActionType.ListDirectories:
                    case CatalogCommandActionType.ListFields:
                    case CatalogCommandActionType.GetMetric:
                    case CatalogCommandActionType.GetState:
                        return false;
                    case CatalogCommandActionType.AddOrUpdateFields:
                    case CatalogCommandActionType.UpdateAssetDescription:
                    case CatalogCommandActionType.DeleteFields:
                    case CatalogCommandActionType.DeleteItem:
                    case CatalogCommandActionType.MoveItem:
                    case CatalogCommandActionType.RenameItem:
                    case CatalogCommandActionType.CreateDirectory:
                    case CatalogCommandActionType.DeleteDirectory:
                    case CatalogCommandActionType.MoveDirectory:
                    case CatalogCommandActionType.RenameDirectory:
                    case CatalogCommandActionType.SetMetric:
                    case CatalogCommandActionType.IncrementMetric:
                    case CatalogCommandActionType.SetState:
                        return true;
                    default:
                        return true;
                }
            }
        }


        // Reads map to Inbound and writes map to Command, mirroring CausesSideEffects; unlike that
        // property, an unknown type throws ArgumentOutOfRangeException here instead of falling
        // back to a default.
        public DependencyKind DependencyKind
        {
            get
            {
                switch( this.CommandType )
                {
                    case CatalogCommandActionType.ListItems:
                    case CatalogCommandActionType.ListDirectories:
                    case CatalogCommandActionType.ListFields:
                    case CatalogCommandActionType.GetMetric:
                    case CatalogCommandActionType.GetState:
                        return DependencyKind.Inbound;
                    case CatalogCommandActionType.AddOrUpdateFields:
                    case CatalogCommandActionType.UpdateAssetDescription:
                    case CatalogCommandActionType.DeleteFields:
                    case CatalogCommandActionType.DeleteItem:
                    case CatalogCommandActionType.MoveItem:
                    case CatalogCommandActionType.RenameItem:
                    case CatalogCommandActionType.CreateDirectory:
                    case CatalogCommandActionType.DeleteDirectory:
                    case CatalogCommandActionType.MoveDirectory:
                    case CatalogCommandActionType.RenameDirectory:
                    case CatalogCommandActionType.SetMetric:
                    case CatalogCommandActionType.IncrementMetric:
                    case CatalogCommandActionType.SetState:
                        return DependencyKind.Command;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }


        // Only the active command is validated, against the module's parameters; settings held by
        // inactive commands are not checked.
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            this.Command.ValidateProperties(res, this.Module.Parameters);
        }


        // Returns null while ArePropertiesValid is false, so the command's GetDescription is never
        // asked to describe a configuration that failed validation.
        public override string Description
        {
            get
            {
                if( !this.ArePropertiesValid )
                {
                    return null;
                }
                return this.Command.GetDescription();
            }
        }


        // Only the active command adds names to RefColumnNames, so switching CommandType changes
        // which columns are reported.
        public override void CollectColumnNames()
        {
            this.Command.CollectColumnNames(this.RefColumnNames);
        }

        // Same delegation as CollectColumnNames, filling RefParameterNames from the active command
        // only.
        public override void CollectParameterNames()
        {
            this.Command.CollectParameterNames(this.RefParameterNames);
        }

        // The type must be read first, because assigning it switches Command, so the following
        // Read fills the command that was just selected. A missing attribute falls back to
        // ListItems, and the child element is looked up with data.Element, which yields null when
        // absent. Inactive commands keep the defaults from the constructor.
        public override void ReadOverride(XElement data)
        {
            this.CommandType = XmlUtil.GetXAttributeEnumValue(data, dw.alr(14768143), CatalogCommandActionType.ListItems);
            this.Command.Read(data.Element(dw.alr(14768375)));
        }

        // Extends the base element with the command type as an attribute and the active command as
        // a child element, using the same dw.alr arguments that ReadOverride looks up. Inactive
        // commands are not written, so their settings do not survive a save and reload.
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            res.Add(
                XmlUtil.CreateAttribute(dw.alr(14768143), this.CommandType),
                this.Command.Save(dw.alr(14768375))
            );
            return res;
        }

        // Each command is cloned with the new action as its owner. CommandType is assigned last so
        // that res.Command refers to one of res's own clones; assigning it before the setters
        // would pick whatever instance res held before they ran.
        public override ActionBase Clone()
        {
            var res = base.Clone<CatalogCommandAction>();
            res.SetCommandListItems((CatalogCommandListItems)this.CommandListItems.Clone(res));
            res.SetCommandListDirectories((CatalogCommandListDirectories)this.CommandListDirectories.Clone(res));
            res.SetCommandAddOrUpdateFields((CatalogCommandAddOrUpdateFields)this.CommandAddOrUpdateFields.Clone(res));
            res.SetCommandUpdateAssetDescription((CatalogCommandUpdateAssetDescription)this.CommandUpdateAssetDescription.Clone(res));
            res.SetCommandListFields((CatalogCommandListFields)this.CommandListFields.Clone(res));
            res.SetCommandDeleteFields((CatalogCommandDeleteFields)this.CommandDeleteFields.Clone(res));
            res.SetCommandDeleteItem((CatalogCommandDeleteItem)this.CommandDeleteItem.Clone(res));
            res.SetCommandMoveItem((CatalogCommandMoveItem)this.CommandMoveItem.Clone(res));
            res.SetCommandRenameItem((CatalogCommandRenameItem)this.CommandRenameItem.Clone(res));
            res.SetCommandCreateDirectory((CatalogCommandCreateDirectory)this.CommandCreateDirectory.Clone(res));
            res.SetCommandDeleteDirectory((CatalogCommandDeleteDirectory)this.CommandDeleteDirectory.Clone(res));
            res.SetCommandMoveDirectory((CatalogCommandMoveDirectory)this.CommandMoveDirectory.Clone(res));
            res.SetCommandRenameDirectory((CatalogCommandRenameDirectory)this.CommandRenameDirectory.Clone(res));
            res.SetCommandSetMetricValue((CatalogCommandSetMetricValue)this.CommandSetMetricValue.Clone(res));
            res.SetCommandGetMetricValue((CatalogCommandGetMetricValue)this.CommandGetMetricValue.Clone(res));
            res.SetCommandIncrementMetric((CatalogCommandIncrementMetric)this.CommandIncrementMetric.Clone(res));
            res.SetCommandSetStateValue((CatalogCommandSetStateValue)this.CommandSetStateValue.Clone(res));
            res.SetCommandGetStateValue((CatalogCommandGetStateValue)this.CommandGetStateValue.Clone(res));
            res.CommandType = this.CommandType;
            return res;
        }


        // Only the step is passed on; the active command writes its own documentation into it.
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            this.Command.GenerateDocumentation(step);
        }

        // Stores the kind and points Command at the matching per-kind instance. The field is
        // assigned before the switch, so a value outside the cases stays stored even though the
        // setter then throws ArgumentOutOfRangeException and Command keeps its previous instance.
        public CatalogCommandActionType CommandType
        {
            get => this._CommandType;
            set
            {
                this._CommandType = value;
                switch( this._CommandType )
                {
                    case CatalogCommandActionType.ListItems:
                        this.Command = this.CommandListItems;
                        break;
                    case CatalogCommandActionType.ListDirectories:
                        this.Command = this.CommandListDirectories;
                        break;
                    case CatalogCommandActionType.AddOrUpdateFields:
                        this.Command = this.CommandAddOrUpdateFields;
                        break;
                    case CatalogCommandActionType.UpdateAssetDescription:
                        this.Command = this.CommandUpdateAssetDescription;
                        break;
                    case CatalogCommandActionType.ListFields:
                        this.Command = this.CommandListFields;
                        break;
                    case CatalogCommandActionType.DeleteFields:
                        this.Command = this.CommandDeleteFields;
                        break;
                    case CatalogCommandActionType.DeleteItem:
                        this.Command = this.CommandDeleteItem;
                        break;
                    case CatalogCommandActionType.MoveItem:
                        this.Command = this.CommandMoveItem;
                        break;
                    case CatalogCommandActionType.RenameItem:
                        this.Command = this.CommandRenameItem;
                        break;
                    case CatalogCommandActionType.CreateDirectory:
                        this.Command = this.CommandCreateDirectory;
                        break;
                    case CatalogCommandActionType.DeleteDirectory:
                        this.Command = this.CommandDeleteDirectory;
                        break;
                    case CatalogCommandActionType.MoveDirectory:
                        this.Command = this.CommandMoveDirectory;
                        break;
                    case CatalogCommandActionType.RenameDirectory:
                        this.Command = this.CommandRenameDirectory;
                        break;
                    case CatalogCommandActionType.SetMetric:
                        this.Command = this.CommandSetMetricValue;
                        break;
                    case CatalogCommandActionType.GetMetric:
                        this.Command = this.CommandGetMetricValue;
                        break;
                    case CatalogCommandActionType.IncrementMetric:
                        this.Command = this.CommandIncrementMetric;
                        break;
                    case CatalogCommandActionType.SetState:
                        this.Command = this.CommandSetStateValue;
                        break;
                    case CatalogCommandActionType.GetState:
                        this.Command = this.CommandGetStateValue;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }


        // Returns an empty array for every command kind, without consulting the parameters.
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            return Array.Empty<PathInfo>();
        }


        // Translates a command class into its kind through GetCommandType and selects that kind;
        // an unmapped class throws ArgumentException before anything on the action changes.
        public void SetCommand(Type commandType)
        {
            this.CommandType = GetCommandType(commandType);
        }


        // Returns the enum description of the kind mapped from the class; for example,
        // typeof(CatalogCommandMoveItem) gives the description of MoveItem. Unmapped classes throw
        // as in GetCommandType.
        public string GetCommandDisplayName(Type commandType)
        {
            return EnumUtil.GetEnumDescription(GetCommandType(commandType));
        }


        // Compares by exact type equality, so a subclass of a command class, or a null argument,
        // matches no branch and reaches the ArgumentException at the end. For example,
        // typeof(CatalogCommandSetMetricValue) returns SetMetric. A new command kind needs a
        // branch here as well as entries in the constructor, Clone, CommandType and both switches
        // above.
        public static CatalogCommandActionType GetCommandType(Type commandType)
        {
            if( commandType == typeof( CatalogCommandListItems ) )
            {
                return CatalogCommandActionType.ListItems;
            }
            if( commandType == typeof( CatalogCommandListDirectories ) )
            {
                return CatalogCommandActionType.ListDirectories;
            }
            if( commandType == typeof( CatalogCommandAddOrUpdateFields ) )
            {
                return CatalogCommandActionType.AddOrUpdateFields;
            }
            if( commandType == typeof( CatalogCommandUpdateAssetDescription ) )
            {
                return CatalogCommandActionType.UpdateAssetDescription;
            }
            if( commandType == typeof( CatalogCommandListFields ) )
            {
                return CatalogCommandActionType.ListFields;
            }
            if( commandType == typeof( CatalogCommandDeleteFields ) )
            {
                return CatalogCommandActionType.DeleteFields;
            }
            if( commandType == typeof( CatalogCommandDeleteItem ) )
            {
                return CatalogCommandActionType.DeleteItem;
            }
            if( commandType == typeof( CatalogCommandMoveItem ) )
            {
                return CatalogCommandActionType.MoveItem;
            }
            if( commandType == typeof( CatalogCommandRenameItem ) )
            {
                return CatalogCommandActionType.RenameItem;
            }
            if( commandType == typeof( CatalogCommandCreateDirectory ) )
            {
                return CatalogCommandActionType.CreateDirectory;
            }
            if( commandType == typeof( CatalogCommandDeleteDirectory ) )
            {
                return CatalogCommandActionType.DeleteDirectory;
            }
            if( commandType == typeof( CatalogCommandMoveDirectory ) )
            {
                return CatalogCommandActionType.MoveDirectory;
            }
            if( commandType == typeof( CatalogCommandRenameDirectory ) )
            {
                return CatalogCommandActionType.RenameDirectory;
            }
            if( commandType == typeof( CatalogCommandSetMetricValue ) )
            {
                return CatalogCommandActionType.SetMetric;
            }
            if( commandType == typeof( CatalogCommandGetMetricValue ) )
            {
                return CatalogCommandActionType.GetMetric;
            }
            if( commandType == typeof( CatalogCommandIncrementMetric ) )
            {
                return CatalogCommandActionType.IncrementMetric;
            }
            if( commandType == typeof( CatalogCommandSetStateValue ) )
            {
                return CatalogCommandActionType.SetState;
            }
            if( commandType == typeof( CatalogCommandGetStateValue ) )
            {
                return CatalogCommandActionType.GetState;
            }

            // Reached for any class not listed above, including null.
            throw new ArgumentException(dw.alr(14768260));
        }
    }
}
