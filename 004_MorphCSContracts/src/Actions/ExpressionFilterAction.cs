using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.DataServices.Expressions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Главный класс, определяющий фильтр на основе формулы.
/// </summary>
[DisplayName("Filter by condition")]
[HelpTopic("filter")]
[MiniHelp("Keep only rows where condition is satisfied (i.e. is true).")]
[ActionCategory("Transform", "Filters")]
[ActionCapability(ActionCapability.FilterData)]
[ActionCapability(ActionCapability.Formula)]
public class ExpressionFilterAction : ActionBase
{
    #region Constructors

    /// <summary>
    /// Default constructor.
    /// </summary>
    public ExpressionFilterAction()
        : base( 1, 1 )
    {

    }

    /// <summary>
    /// Creates a filter with the given condition.
    /// </summary>
    /// <param name="condition">Filter condition.</param>
    public ExpressionFilterAction( string condition )
        : base( 1, 1 )
    {
        // ------------
        this.Condition = condition;
        // ------------
    }

    #endregion

    #region Public properties (with backend)

    /// <summary>
    /// Starts empty rather than null, so an unset condition fails the required-string check instead
    /// of throwing.
    /// </summary>
    string _condition = string.Empty;
    /// <summary>
    /// Формула, которая функционируя как фильтр должна вырачиваться в F#'ов true. 
    /// </summary>			
    public string Condition
    {
        get { return this._condition; }
        set { this._condition = value; }
    }

    #endregion

    #region Internal mechanics

    /// <summary>
    /// Проверяет
    /// </summary>
    protected override void
        ValidatePropertiesOverride( Morph.CSContracts.Errors.ErrorCollection res )
    {
        ValidationUtil.ValidateRequiredStringProperty( res, this.Condition, nameof( Condition ), false );
    }

    public override string Description
    {
        get
        {
            // With an invalid condition this returns null, not text, so callers must cope with a
            // missing description.
            if( this.ArePropertiesValid )
            {
                // ----------------------
                return $"Keep rows which satisfy condition '{Condition}";
                // ----------------------
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Parameter names come from scanning the condition formula, so they change whenever Condition
    /// changes.
    /// </summary>
    public override void CollectParameterNames()
    {
        // ------------
        CollectParameterNames( FormulaModule.CollectParamNames( this.Condition ) );
        // ------------
    }

    /// <summary>
    /// The columns the condition reads (its field names, as TrimByConditionAction collects them).
    /// </summary>
    public override void CollectColumnNames()
    {
        // ------------
        CollectColumnNames( FormulaModule.CollectFieldNames( this.Condition ) );
        // ------------
    }

    #endregion

    #region Save and Load

    /// <summary>
    /// Метод читает содержимое действия из XML.
    /// </summary>
    /// <param name="data">XML с данными.</param>
    public override void ReadOverride( XElement data )
    {
        // ---------------
        this.Condition =
            XmlUtil.GetXAttributeValue( data, nameof( Condition ), true, false );
        // --------------
    }

    /// <summary>
    /// Метод сохранения объекта в XML.
    /// </summary>
    /// <param name="name">Имя корневого элемента XML.</param>
    public override XElement
        Save( string name )
    {
        // ---------------
        // Читаем ввицу базового класса.
        XElement res = base.Save( name );
        // ---------------
        // Добавляем XML-атрибуты для данного действия.
        XmlUtil.AddStringAttributeIfNotEmpty( res, nameof( Condition ), Condition, false );
        // ------------
        return res;
    }

    #endregion

    #region Cloning

    /// <summary>
    /// Condition is set after the base clone; it is a string and immutable, so sharing the value
    /// between the two actions is enough.
    /// </summary>
    public override ActionBase Clone()
    {
        // ---------------
        ExpressionFilterAction result = base.Clone<ExpressionFilterAction>();
        // ---------------
        result.Condition = this.Condition;
        return result;
        // --------------
    }

    #endregion

    #region Documentation

    /// <summary>
    /// The condition goes into its own paragraph as expression text, separate from the fixed
    /// description line.
    /// </summary>
    public override void GenerateDocumentation( Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors )
    {
        // --------------
        // ------------
        step.Description.AddText( $"Применить фильтр." );
        // ------------
        step.Items.Add( new Paragraph( new ExpressionText( this.Condition ) ) );
        // --------------
    }

    #endregion
}
