/*
 * Defines a recipe step that sends a system prompt and a user prompt to an AI completion service
 * reached through a data connector definition, with a token limit, a flag for usage-info columns
 * and optional file attachments. Validation, parameter and column collection, path dependencies,
 * serialization and cloning each walk the same members: the connector definition, the two prompts
 * and the attachment collection. The step declares side effects and a fixed inbound dependency
 * kind. Reading and saving are symmetric, except that the attachments element is written only when
 * the list is non-empty and read only when that element is present.
 */
namespace Morph.CSContracts.Actions;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Settings;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.DataServices;

/// <summary>
/// Contains the "Ask AI" recipe step definition.
/// </summary>
[DisplayName(250_000_048)] // $Ask AI$
[HelpTopic("chatgpt")]
[MiniHelp(250_000_049)]
[ActionCategory( "Workflow", "App/Cloud" )] 
[ActionCapability(ActionCapability.AskAI)]
public class AskAiAction: ActionBase, 
  IActionWithDataConnector<OpenAiDataConnectorBase>
  , IActionWithPathDependencies
{
  /// <summary>
  /// False unless set, and also false when the attribute is missing on read.
  /// </summary>
  private bool _addColumnsWithUsageInfo;
  /// <summary>
  /// Each action starts with its own definition; Clone gives the copy the result of
  /// DataConnectorDefinition.Clone().
  /// </summary>
  private DataConnectorDefinition _dataConnectorDefinition = new (); 
  /// <summary>
  /// A new action starts with a vocabulary-supplied system prompt, so that required field is not
  /// empty by default.
  /// </summary>
  private string _systemPromptText = VocabularyPOC.AP_ControlAIvoice;
  private string _userPromptText = string.Empty;
  /// <summary>
  /// A newly constructed action starts at 256, but ReadOverride uses 120 when the attribute is
  /// absent, so the two paths give different defaults.
  /// </summary>
  private int _maximumLengthTokens = 256;
  /// <summary>
  /// Attachment paths; an empty collection means no attachments and no path dependencies.
  /// </summary>
  private TypifiedPathCollection _attachmentNames = new TypifiedPathCollection();

  //=============================================================================================

  /// <summary>
  /// Constructs a new instance of "Ask AI" action.
  /// </summary>
  public AskAiAction() : base( 1, 1 ) 
  {
  }


  //--------------------------------------------------------------------------------------
  /// <summary>
  /// Settings for accessing the data connector
  /// </summary>
  //--------------------------------------------------------------------------------------
  public DataConnectorDefinition DataConnectorDefinition
  {
    get
    { return _dataConnectorDefinition; }
    set
    { _dataConnectorDefinition = value; }
  }


  //--------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IActionWithDataConnector.SetDataConnectorReference">documentation.</see>
  /// </summary>
  //--------------------------------------------------------------------------------------
  public void SetDataConnectorReference( String name, bool isShared )
  {
    // Passes the name and the shared flag straight to the connector definition.
    DataConnectorDefinition.SetReference( name, isShared );
  }

  //--------------------------------------------------------------------------------------
  /// <summary>
  /// Indicates the kind of dependencies this action has with regard to path dependencies. Since this action writes 
  /// the results in files, the kind of dependencies is <see cref="DependencyKind.Inbound">inbound</see>.
  /// </summary>
  //--------------------------------------------------------------------------------------
  public DependencyKind DependencyKind
  {
    get
    {
      // Fixed value that does not depend on the configured prompts or attachments.
      return ( DependencyKind.Inbound );
    }
  }

  //--------------------------------------------------------------------------------------
  /// <summary>
  /// System prompt
  /// </summary>
  //--------------------------------------------------------------------------------------
  public string SystemPromptText
  {
    get
    { return _systemPromptText; }
    set
    { _systemPromptText = value!; }
  }


  //--------------------------------------------------------------------------------------
  /// <summary>
  /// User prompt
  /// </summary>
  //--------------------------------------------------------------------------------------
  public string UserPromptText
  {
    get
    { return _userPromptText; }
    set
    { _userPromptText = value!; }
  }


  //--------------------------------------------------------------------------------------
  /// <summary>
  /// Maximum number of tokens in the completion query response
  /// </summary>
  //--------------------------------------------------------------------------------------
  public int MaximumLengthTokens
  {
    get
    { return _maximumLengthTokens; }
    set
    { _maximumLengthTokens = value; }
  }

  //--------------------------------------------------------------------------------------
  /// <summary>
  /// Flag that indicates if the AI query input/output data must be added to the original input columns
  /// </summary>
  //--------------------------------------------------------------------------------------
  public bool AddColumnsWithUsageInfo
  {
    get
    { return _addColumnsWithUsageInfo; }
    set
    { _addColumnsWithUsageInfo = value; }
  }

  //--------------------------------------------------------------------------------------
  /// <summary>
  /// Gets or sets the collection of attachments to include with this Ask AI action
  /// </summary>
  //--------------------------------------------------------------------------------------
  public TypifiedPathCollection AttachmentNames
  {
    get
    { return _attachmentNames; }
    set
    { _attachmentNames = value; }
  }

  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="ActionBase.ValidatePropertiesOverride" />
  /// </summary>
  //------------------------------------------------------------------------------------
  protected override void ValidatePropertiesOverride( ErrorCollection res )
  {
    // The connector settings are checked first, against the module's parameters.
    DataConnectorDefinition.ValidateProperties( res, Module.Parameters, VocabularyWeb.Settings );

    // Both prompts are checked as required strings, each reported under its own label.
    ValidationUtil.ValidateRequiredStringProperty( res, SystemPromptText, VocabularyPOC.SystemPrompt ); 
    ValidationUtil.ValidateRequiredStringProperty( res, UserPromptText, VocabularyPOC.UserPrompt ); 
    // Attachments are validated in the context of the project, module parameters and first input.
    AttachmentNames.ValidateProperties( res, VocabularyRES.AttachmentNames, true, Project, Module.Parameters, FirstInput );

  }

  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="ActionBase.Description" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override string? Description => VocabularyPOC.AP_AIcompletion;

  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="ActionBase.InputOutputDescription" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override InputOutputDescription InputOutputDescription
  {
    get
    {
      // The connector description is shown, and the result flagged as true, only when the
      // connector's properties are valid; otherwise the text is empty and the flag is false.
      if( DataConnectorDefinition.ArePropertiesValid( Module.Parameters ) == false )
      {
        return new InputOutputDescription( VocabularyPOC.AIprompt, string.Empty, false ); 
      }
      else
      {
        return new InputOutputDescription( VocabularyPOC.AIprompt, DataConnectorDefinition.Description, true ); 
      }
    }
  }

  /// <summary>
  /// See <see cref="ActionBase.CausesSideEffects"/>.
  /// </summary>
  public override bool CausesSideEffects => true;

  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IActionWithPathDependencies.CollectPathDependencies" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public PathInfo[] CollectPathDependencies( ParameterCollection parameters )
  {
    // A null or empty collection yields an empty array rather than null, so callers can iterate
    // the result directly.
    if( !AttachmentNames.IsListNullOrEmpty() )
    {
      // Produces one entry per attachment, in the same order, each tagged with
      // DependencyKind.Read; for example, two attachments give an array of length 2, filled at
      // indices 0 and 1.
      PathInfo[] arr = new PathInfo[AttachmentNames.Count]; 

      for( int i = 0; i <= AttachmentNames.Count - 1; i++ )
      {
        arr[i] = PathInfo.FromTypifiedPath( AttachmentNames[i], Project, parameters, FirstInput, false, DependencyKind.Read );  
      }

      return arr; 
    }
    else
    {
      return Array.Empty<PathInfo>(); 
    }
  }


  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="ActionBase.CollectColumnNames" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override void CollectColumnNames()
  {
    // Column references are collected only from the attachment paths; the prompt texts are not
    // scanned for columns.
    AttachmentNames.CollectColumnNames( RefColumnNames ); 
  }



  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="ActionBase.CollectParameterNames" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override void CollectParameterNames()
  {
    // Parameter names are gathered from four sources: the connector, both prompt templates and the
    // attachment paths.
    DataConnectorDefinition.CollectParameterNames( RefParameterNames );

    CollectParameterNames( ParameterTextTemplate.CollectParamNamesFromText( UserPromptText ) ); 
    CollectParameterNames( ParameterTextTemplate.CollectParamNamesFromText( SystemPromptText ) ); 
    AttachmentNames.CollectParameterNames( RefParameterNames ); 
  }


  #region Serialization / de-serialization

  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IAction.Read" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override void ReadOverride( XElement data )
  {
    // The connector is read from a child element, while the prompts and numeric values are read
    // from attributes.
    DataConnectorDefinition.Read( data.Element( Xml.DataConnectorDefinitionElem )); 
    SystemPromptText = XmlUtil.GetXAttributeValue(data, XmlAtt.Attribute_SystemPromptText, true, false); 
    UserPromptText = XmlUtil.GetXAttributeValue( data, XmlAtt.Attribute_UserPromptText, true, false );
    AddColumnsWithUsageInfo = XmlUtil.GetXAttributeBoolValue( data, XmlAtt.Attribute_AddColumnsWithUsageInfo, false );
    // Falls back to 120 when the attribute is absent.
    MaximumLengthTokens = XmlUtil.GetXAttributeIntValue( data, XmlAtt.Attribute_MaximumLengthTokens, 120 );

    // Without the element, the current collection is kept, which is empty on a new instance.
    if( data.Element( XmlAtt.Element_AttachmentNames ) != null )
    {
      AttachmentNames.Read( data.Element( XmlAtt.Element_AttachmentNames ) );   
    }

  }


  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IAction.Save" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override XElement Save( string name )
  {
    XElement root = base.Save(name); 

    // The connector is saved as a child element and the other settings as attributes, matching the
    // layout ReadOverride expects.
    root.Add( 
      DataConnectorDefinition.Save( Xml.DataConnectorDefinitionElem )
      , XmlUtil.CreateAttribute( XmlAtt.Attribute_SystemPromptText, SystemPromptText )
      , XmlUtil.CreateAttribute( XmlAtt.Attribute_UserPromptText, UserPromptText ) 
      , XmlUtil.CreateAttribute( XmlAtt.Attribute_AddColumnsWithUsageInfo, AddColumnsWithUsageInfo ) 
      , XmlUtil.CreateAttribute( XmlAtt.Attribute_MaximumLengthTokens, MaximumLengthTokens ) 
    ); 
  
    // Omitted when empty, which matches the optional read above.
    if( !AttachmentNames.IsListNullOrEmpty() )
    {
      root.Add( AttachmentNames.Save( XmlAtt.Element_AttachmentNames ) ); 
    }
  
    return root; 
  }

  #endregion


  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IAction.Clone" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override ActionBase Clone()
  {
    AskAiAction copy = base.Clone<AskAiAction>(); 
    // The connector definition and the attachments receive the results of their own Clone() calls
    // instead of the original references; strings, the int and the bool are assigned directly.
    copy.DataConnectorDefinition = DataConnectorDefinition.Clone(); 
    copy.SystemPromptText = SystemPromptText; 
    copy.UserPromptText = UserPromptText; 
    copy.AddColumnsWithUsageInfo = AddColumnsWithUsageInfo; 
    copy.MaximumLengthTokens = MaximumLengthTokens; 
    copy.AttachmentNames = AttachmentNames.Clone(); 

    return copy; 
  }

  //------------------------------------------------------------------------------------
  /// <summary>
  /// See <see cref="IAction.GenerateDocumentation" />
  /// </summary>
  //------------------------------------------------------------------------------------
  public override void GenerateDocumentation( Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors )
  {
    // Documentation is one fixed phrase, independent of the prompts, the connector and the
    // attachments.
    step.Description.AddText( VocabularyPOC.AP_UseGenAI );
  }
}
