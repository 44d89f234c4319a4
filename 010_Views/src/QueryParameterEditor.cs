/*
 * Edits a query's parameter collection and commits changes back to that query.
 */
using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.Engine;

internal sealed class QueryParameterEditor : ParameterEditorBase
{
    private readonly Query _Query;

    public QueryParameterEditor(Query query)
    {
        _Query = query;
    }

    public Query GetQuery() => _Query;

    public override ParameterCollection GetParameters()
    {
        return this.GetQuery().Parameters;
    }
    
    /// <summary>
    /// Evaluates the parameters inside a throwaway module with a fresh project; nothing is stored
    /// on the query here.
    /// </summary>
    public override void SetParameters(ParameterCollection parameters)
    {
        Morph.Engine.Parameters.EvaluateInModule(new Module() { Project = new Project(), Parameters = parameters });
    }
    
    public override bool? ValidateParameters(ParameterCollection parameters)
    {
        // Returns true after committing a differing collection. Returns null, not false, when
        // ParameterComparer(false) finds every item equal. A commit assigns, evaluates and raises
        // Changed, in that order.
        var changes = new NamedItemCollection(this.GetQuery());
        if (!parameters.SequenceEqual(this.GetQuery().Parameters, new ParameterComparer(false)))
        {
            changes.AddItem("Parameters", this.GetQuery().Parameters, parameters);
        }
        
        if (changes.HasItems())
        {
            this.GetQuery().Parameters = parameters;
            this.SetParameters(parameters);
            this.RaiseChanged(this, EventArgs.Empty);
            return true;
        }
        
        return null;
    }
}
