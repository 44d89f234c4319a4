/*
 * Represents one leaf of a condition tree, pairing an optional column with a condition. The Column
 * and Condition setters keep the condition's own Column pointing at the token's column, whichever
 * is assigned first. Read and Save round-trip the column and the condition as XML, choosing the
 * condition type from its element name. Validation, compatibility checks, display text, cloning
 * and equality all delegate to the column and condition when they are present.
 */
using System.Text;
using System.Xml.Linq;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;
public class ConditionToken : ConditionTreeItem
{
	public ConditionToken() : base() {}
	/// <summary>
	/// Picks a default condition from the column type: Boolean columns get ConditionTrue, every
	/// other type gets ConditionEquals.
	/// </summary>
	public ConditionToken(ConditionColumn column) : this()
	{
		Column = column;
		if (column.Type == DbColumnType.Boolean)
			Condition = new ConditionTrue();
		else
			Condition = new ConditionEquals();
	}
	public ConditionToken(ConditionColumn column, ConditionBase condition)
	{
		Column = column;
		Condition = condition;
	}
	public ConditionToken(ConditionBase condition)
	{
		Condition = condition;
	}

	/// <summary>
	/// Only records the parent group; the column and condition stay unset until assigned.
	/// </summary>
	public ConditionToken(ConditionGroup group) : this()
	{
		this.ParentGroup = group;
	}

	private ConditionColumn cachedColumn;
	private ConditionBase cachedCondition;
	/// <summary>
	/// Each new token gets a fresh id; Clone copies it so ConditionTree.CloneExcept can find this
	/// token's counterpart inside a cloned tree.
	/// </summary>
	private Guid cloneId = Guid.NewGuid();

	public ConditionBase Condition
	{
		get { return this.cachedCondition; }
		// Setting the condition after the column, or the column after the condition, both end with
		// the condition linked to this token's column.
		set
		{
			this.cachedCondition = value;
			if (this.cachedColumn != null && this.cachedCondition != null)
				this.cachedCondition.Column = this.cachedColumn;
		}
	}

	public ConditionColumn Column
	{
		get { return this.cachedColumn; }
		set
		{
			this.cachedColumn = value;
			if (this.cachedCondition != null && this.cachedColumn != null)
				this.cachedCondition.Column = this.cachedColumn;
		}
	}

	#region Read, Save

	public override void Read(XElement data)
	{
		base.Read(data);

		var element = data.Element("Column");
		if (element != null)
		{
			this.Column = new ConditionColumn();
			// The column's own Read fills in its data from the Column element.
			this.Column.Read(data.Element("Column")!);
		}

		var xElement = data.Element("Condition");
		if (xElement != null)
		{
			// Only the first child of the Condition element is read; its element name (the
			// condition's type name, as written by Save) selects the concrete class.
			var xElement1 = xElement.Elements().FirstOrDefault()!;
			this.Condition = ConditionBase.Create(xElement1.Name.ToString());
			this.Condition.Read(xElement1);
		}
	}

   public override XElement Save(string name)
    {
        var element = base.Save(name);
        if (Column != null)
      {
          element.Add(this.Column.Save("Column"));
      }

        if (Condition != null)
        {
            var xElement = new XElement("Condition");
            // The wrapped element is named after the runtime type, which is what Read passes to
            // ConditionBase.Create.
            xElement.Add(Condition.Save(Condition.GetType().Name));
            element.Add(xElement);
        }

        return element;
    }

    #endregion

    #region Methods

    public override void CollectParameterNames(List<string> names)
    {
	    if (Condition != null)
		    Condition.CollectParameterNames(names);
    }

    public override void Validate(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
	{
        // Both branches validate the condition; the column is validated only when it is set and
        // available.
        if (Column != null && !Column.IsUnavailable)
        {
            Column.Validate(res);
            ValidateCondition(res, parameters, metaDataset);
        }
        else
        {
            ValidateCondition(res, parameters, metaDataset);
        }

    }

    private void ValidateCondition(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
	{
		if (Condition == null)
			res.Add(new MissingPropertyValueError("Condition", null));
        else
           Condition.Validate(res, parameters, metaDataset);
    }

    /// <summary>
    /// Validates single condition token
    /// </summary>
    public override void ValidateCompatibility(ErrorCollection res)
	{
		// Tokens without an available column or without a condition add no compatibility error.
		if (Column != null && !Column.IsUnavailable && Condition != null)
		{
			var columnDataType = EnumUtil.GetEnumDescription(Column.Type).ToLower(); //Type of db column of a token
			var conditionDataType = EnumUtil.GetEnumDescription(Condition.ValueDataType).ToLower(); //Type of values of a token's condition

			// Appropriateness is checked first, so a token adds at most one error: the operator
			// mismatch, or else the value-type mismatch.
			bool isApropriate = Condition.IsAppropriate(Column.Type); //Are column and its condition compatible in terms of operators like text/number/bool
			bool isCompatible = Condition.IsCompatible(Column.Type); //Whether types of values are set (not Other), and whether types of values are valid (text for text op, e.g.)

			if (!isApropriate)
				res.Add(new Error($"{columnDataType} column can't use comparison on {DisplayName}."));
			else if (!isCompatible)
			{
				// The message names the value type only for single-value conditions.
				string msg = Condition.HasMultipleValues
					? $"{columnDataType} can't have values for comparison {DisplayName}."
					: $"{columnDataType} can't have {conditionDataType} value on {DisplayName}."; //e.g. text can't use number for comparison

				res.Add(new Error(msg));
			}
		}
	}

	#endregion

	#region Other

	public override string DisplayName
	{
		get
		{
			if (this.Condition == null)
				return "Empty";

			return this.Condition.DisplayNameWithColumn;
		}
	}

	public string ColumnDisplayName
	{
		get
		{
			// Falls back from column name, to the custom-expression label for ConditionCustom, to
			// the unspecified-column label.
			if (this.cachedColumn != null)
				return this.cachedColumn.Name;
			if (this.cachedCondition is ConditionCustom)
				return ConditionStrings.CustomExpression;
			return ConditionStrings.UnspecifiedColumn;
		}
	}

	public Guid CloneId
	{
		get { return this.cloneId; }
		set { this.cloneId = value; }
	}

	#endregion Other

	public override ConditionTreeItem Clone()
	{
		// Negation, note and CloneId are copied; selection and parent group are not, and column
		// and condition are cloned rather than shared.
		var clone = new ConditionToken()
		{
			IsNegated = this.IsNegated,
			Note = this.Note,
			CloneId = this.CloneId
		};
		if (Column != null)
			clone.Column = Column.Clone();
		if (Condition != null)
			clone.Condition = Condition.Clone();
        return clone;
	}

	public override bool Equals(ConditionTreeItem other)
	{
		if (!base.Equals(other))
			return false;

		var otherToken = other as ConditionToken;
		if (otherToken == null) return false;

		// Condition and column are compared only when this token has them set.
		if (this.Condition != null && !this.Condition.Equals(otherToken.Condition))
			return false;
		if (this.Column != null && !this.Column.Equals(otherToken.Column))
			return false;

		return true;
	}

    public override void GenerateDocumentation(StringBuilder sb)
    {
        // Output is column name, a space, then the condition's text; a negated ConditionTrue on
        // column Active gives "Active is not true".
        sb.Append(this.ColumnDisplayName);
        sb.Append(' ');
        if (Condition != null)
            Condition.GenerateDocumentation(sb, this.IsNegated);
        else
            sb.Append(this.DisplayName);
    }
}
