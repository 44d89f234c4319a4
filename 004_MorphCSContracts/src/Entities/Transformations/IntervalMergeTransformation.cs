using System.Xml.Linq;
using System.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Entities.Transformations
{
  /// <summary>
  /// Defines a transformation for matching a dataset to a dictionary by ranges in defined by two columns.
  /// </summary>
  [Tags(new [] { "Advanced" })]
  [MiniHelp(@"Merge two tables based on whether values in one table are within "
    + "boundaries defined by two columns in another table.")]
  [DisplayName(@"Interval merge")]
  [HelpTopic("intervalmerge")]
  public class IntervalMergeTransformation : TransformationBase
  {
    #region Private fields

    // Holds the resolved table; secondTableName is used only while no table is resolved.
    private Table secondTable;
    private string secondTableName;

    #endregion

     #region Public properties

    /// <summary>
    /// Gets or sets the name of the column to match.
    /// </summary>
    /// <value>The name of the column to match.</value>
    public string MatchColumnName { get; set; }

    /// <summary>
    /// Gets or sets the name of the column to use as the lower boundary.
    /// </summary>
    /// <value>The name of the column to use as the lower boundary.</value>
    public string LowerBoundaryColumnName { get; set; }

    /// <summary>
    /// Gets or sets the name of the column to use as the upper boundary.
    /// </summary>
    /// <value>The name of the column to use as the upper boundary.</value>
    public string UpperBoundaryColumnName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to take additional direct matching conditions into account.
    /// </summary>
    /// <value>
    /// <c>true</c> if direct matching conditions should be taken into account; otherwise, <c>false</c>.
    /// </value>
    public bool AddDirectMatchingConditions { get; set; }

    /// <summary>
    /// Gets or sets the additional direct matching conditions (if they are taken into account).
    /// </summary>
    /// <value>The matching columns.</value>
    public NamePairCollection MatchingColumns { get; set; }
    
    /// <summary>
    /// Gets or sets the columns of the second table to add to the data being transformed.
    /// </summary>
    /// <value>The columns to copy.</value>
    public StringCollection Columns { get; set; }
    
    /// <summary>
    /// Gets or sets the second table providing the data to copy.
    /// </summary>
    /// <value>The second table.</value>
    public override Table SecondTable
    {
      get
      { 
        return secondTable; 
      }
      set
      {
        secondTable = value;
        if (secondTable != null)
        {
          // Attaching a table also wires its output as the second input and records its name.
          SecondInput = secondTable.Output;
          SecondTableName = secondTable.Name;
        }
        else
        {
          // Clearing the table disconnects the second input but keeps the last name stored.
          SecondInput = null;
        }
      }
    }

    /// <summary>
    /// Gets or sets the name of the second table.
    /// </summary>
    /// <value>The name of the second table.</value>
    public override string SecondTableName
    {
      get
      {
        // A resolved table's current name takes precedence, so a renamed table is reported by its
        // new name.
        return secondTable != null ? secondTable.Name : secondTableName;
      }
      set
      {
        secondTableName = value;
      }
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="IntervalMergeTransformation"/> class.
    /// </summary>
    public IntervalMergeTransformation() : base(twoSideInputs, onePrimaryOutput)
    {
      SecondTableName = string.Empty;
      MatchColumnName = string.Empty;
      LowerBoundaryColumnName = string.Empty;
      UpperBoundaryColumnName = string.Empty;
      MatchingColumns = new NamePairCollection();
      Columns = new StringCollection();
    }

    /// <summary>
    /// Handles the renaming of the second table.
    /// </summary>
    /// <param name="table">The table.</param>
    /// <param name="newName">The new name.</param>
    public override void HandleSecondTableRename(Table table, string newName)
    {
      // Reacts only to a rename of the table this step uses; other tables are ignored.
      if (table == SecondTable)
      {
        SecondTableName = newName;
      }
    }

    /// <summary>
    /// Initializes the properties of the transformation which are based on the first table.
    /// </summary>
    /// <param name="proj">The project.</param>
    /// <param name="table">The first table.</param>
    public override void InitializeProperties(Project proj, Table table)
    {
      base.InitializeProperties(proj, table);
      if (SecondTable != null)
      {
        // Matching pairs are rebuilt from both inputs whenever a second table is attached,
        // replacing any edited pairs.
        MatchingColumns = MorphUtil.InitializeMatchingColumns(FirstInput, SecondTable.Output);
      }
    }

    /// <summary>
    /// Validates the properties specific to this transformation.
    /// </summary>
    /// <param name="proj">The project.</param>
    /// <param name="res">The collection of validation errors.</param>
    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
    {
      ValidationUtil.ValidateRequiredStringProperty(res, MatchColumnName, Resources.MatchColumn, false);
      ValidationUtil.ValidateRequiredStringProperty(res, LowerBoundaryColumnName, Resources.LowerBoundaryColumn, false);
      ValidationUtil.ValidateRequiredStringProperty(res, UpperBoundaryColumnName, Resources.UpperBoundaryColumn, false);
      // Also true when both names are empty, which adds this error next to the missing-name
      // errors.
      if (LowerBoundaryColumnName == UpperBoundaryColumnName)
      {
        res.AddError(new Error(Resources.UpperAndLowerBoundaryAreTheSame));
      }
      if (Util.IsListNullOrEmpty(Columns))
      {
        res.Add(Resources.NoColumnNames);
      }
      // Each copied column name must be non-empty; duplicates are checked over the whole list
      // afterwards.
      foreach (var col in Columns)
      {
        ValidationUtil.ValidateRequiredStringProperty(res, col, Resources.EmptyToAdd, false);
      }
      ValidationUtil.ValidateDuplicateNames(res, Columns, Resources.CopiedNames, false);
      // Direct matching rules are checked only when enabled, so unused pairs in the list never
      // fail validation.
      if (AddDirectMatchingConditions)
      {
        if (Util.IsListNullOrEmpty(MatchingColumns))
        {
          res.Add(Resources.NoMatchingConditions);
        }
        foreach (var pair in MatchingColumns)
        {
          ValidationUtil.ValidateRequiredStringProperty(res, pair.Name1, Resources.EmptyNameInTransformedData, false);
          ValidationUtil.ValidateRequiredStringProperty(res, pair.Name2, Resources.EmptyNameInMatchTable, false);
        }
        ValidationUtil.ValidateDuplicateNames(res, MatchingColumns.Names1, Resources.TransformedDataNames, false);
        ValidationUtil.ValidateDuplicateNames(res, MatchingColumns.Names2, Resources.MatchColumnDataNames, false);
      }
      // Validate the presence of matching columns.
      if (IsFirstInputCalculated)
      {
        ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, MatchColumnName);
        if (AddDirectMatchingConditions)
        {
          ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, MatchingColumns.Names1);
        }
      }
      // The bounds and copied columns all come from the second table, so they are checked against
      // the second input.
      if (IsSecondInputCalculated)
      {
        ValidationUtil.ValidateColumnExistence(res, SecondInput.Dataset, LowerBoundaryColumnName);
        ValidationUtil.ValidateColumnExistence(res, SecondInput.Dataset, UpperBoundaryColumnName);
        ValidationUtil.ValidateColumnsExistence(res, SecondInput.Dataset, Columns);
        if (AddDirectMatchingConditions)
        {
          ValidationUtil.ValidateColumnsExistence(res, SecondInput.Dataset, MatchingColumns.Names2);
        }
      }
    }

    #region Public overrides

    /// <summary>
    /// Gets the short transformation description based on its properties.
    /// </summary>
    public override string Description
    {
      get
      {
        if (ArePropertiesValid)
        {
          if (Columns.Any())
          {
            return Resources.MergeIn + ContractsUtil.ColumnNames(Columns) + Resources.From + ContractsUtil.TableName(SecondTableName)
              + Resources.InTransformedDatasetWhere + ContractsUtil.ColumnName(MatchColumnName);
          }
          // Cannot normally be reached, since validation rejects an empty column list.
          return DisplayName + Resources.NoColumnsSpecified;
        }
        return null;
      }
    }

    /// <summary>
    /// Collects the column names used in this transformation.
    /// </summary>
    public override void CollectColumnNames()
    {
      // Collects the names from both tables in one set: first-table match and pair names,
      // second-table bounds and copied columns.
      CollectColumnNames(new[] { MatchColumnName, LowerBoundaryColumnName, UpperBoundaryColumnName });
      if (AddDirectMatchingConditions)
      {
        CollectColumnNames(MatchingColumns.Select(np => np.Name1));
        CollectColumnNames(MatchingColumns.Select(np => np.Name2));
      }
      CollectColumnNames(Columns);
    }

    /// <summary>
    /// Reads the properties of the transformation from an XML element.
    /// </summary>
    /// <param name="data">The XML element.</param>
    public override void ReadOverride(XElement data)
    {
      MatchColumnName = data.GetXAttributeValue(Att.MatchColumnName, true);
      LowerBoundaryColumnName = data.GetXAttributeValue(Att.LowerBoundaryName, true);
      UpperBoundaryColumnName = data.GetXAttributeValue(Att.UpperBoundaryName, true);
      AddDirectMatchingConditions = data.GetXAttributeBoolValue(Att.AddDirectMatching, false);
      // Pairs are read only when direct matching is enabled, which mirrors Save writing them only
      // then.
      if (AddDirectMatchingConditions)
      {
        MatchingColumns.Read(data.Element(Elem.MatchColumns));
      }
      Columns.Read(data.Element(Elem.Columns));
      // Only the name is read here; ReadReferences resolves it to a table later, after all tables
      // exist.
      SecondTableName = data.GetXAttributeValue(Att.SecondTable, true);
    }

    /// <summary>
    /// Reads the references of the transformation from an XML element.
    /// </summary>
    /// <param name="data">The XML element.</param>
    /// <param name="proj">The project.</param>
    public override void ReadReferences(XElement data, Project proj)
    {
      // When no table has that key the setter receives null, the second input is cleared and the
      // stored name is kept.
      SecondTable = proj.ModelObjects.FindTableByKey(SecondTableName);
    }

    /// <summary>
    /// Saves the transformation as an XML element of the project file.
    /// </summary>
    /// <param name="name">The name of the XML element.</param>
    /// <returns>The XML element.</returns>
    public override XElement Save(string name)
    {
      var res = base.Save(name);
      // Empty names are left out of the file; ReadOverride then reads these attributes as required
      // values.
      res.AddStringAttributeIfNotEmpty(Att.SecondTable, SecondTableName);
      res.AddStringAttributeIfNotEmpty(Att.MatchColumnName, MatchColumnName);
      res.AddStringAttributeIfNotEmpty(Att.LowerBoundaryName, LowerBoundaryColumnName);
      res.AddStringAttributeIfNotEmpty(Att.UpperBoundaryName, UpperBoundaryColumnName);
      res.Add(new XAttribute(Att.AddDirectMatching, AddDirectMatchingConditions));
      if (AddDirectMatchingConditions)
      {
        res.Add(MatchingColumns.Save(Elem.MatchColumns));
      }
      res.Add(Columns.Save(Elem.Columns));
      return res;
    }

    /// <summary>
    /// Deep clones this instance of the transformation.
    /// </summary>
    /// <returns>The clone of this instance.</returns>
    public override TransformationBase Clone()
    {
      // The second table is shared by reference rather than cloned, while the column lists are
      // deep copies.
      return new IntervalMergeTransformation
      {
        SecondTable = SecondTable,
        SecondTableName = SecondTableName,
        MatchColumnName = MatchColumnName,
        LowerBoundaryColumnName = LowerBoundaryColumnName,
        UpperBoundaryColumnName = UpperBoundaryColumnName,
        Columns = this.Columns.Clone(),
        MatchingColumns = MatchingColumns.Clone(),
        AddDirectMatchingConditions = AddDirectMatchingConditions
      };
    }

    /// <summary>
    /// Generates the documentation item for this transformation.
    /// </summary>
    /// <param name="step">The step item to populate.</param>
    public override void GenerateDocumentation(Step step)
    {
      step.Description.AddText(Resources.MergeFrom);
      step.Description.AddTableName(SecondTableName, true);
      step.Items.Add(new List(ListType.Unordered, Columns));
      var para = step.AddParagraph(Resources.ForEachLine);
      para.AddColumnName(MatchColumnName);
      para.AddText(Resources.InFirst);
      para.AddColumnName(LowerBoundaryColumnName);
      para.AddText(Resources.And);
      para.AddColumnName(UpperBoundaryColumnName);
      para.AddText(Resources.Dot);
      if (AddDirectMatchingConditions)
      {
        step.AddParagraph(Resources.AndDirectColumnMatching);
        // Two-column table: a header row with the table labels, then one row per pair of
        // first-table and second-table names.
        var t = new Documentation.Table(2);
        t.AddRow(Resources.FirstTable, Resources.SecondTableColon + SecondTableName);
        foreach (var pair in MatchingColumns)
        {
          t.AddRow(pair.Name1, pair.Name2);
        }
        step.Items.Add(t);
      }
      var para2 = step.AddParagraph(Resources.LineMatching);
      para2.AddTableName(SecondTableName, true);
      para2.AddText(Resources.From);
    }

    #endregion
  }
}
