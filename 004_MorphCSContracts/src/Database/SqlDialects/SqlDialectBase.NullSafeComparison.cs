namespace Morph.CSContracts.Database.SqlDialects;

public abstract partial class SqlDialectBase : ISqlDialect {

    /// <summary>
    /// A condition that is true when both expressions are equal or both are NULL (a plain "=" is
    /// never true when either side is NULL). Dialects with a null-safe operator of their own override it.
    /// </summary>
    public virtual string GenerateNullSafeComparison(string expression1, string expression2) {
        return "((" + expression1 + " = " + expression2 + " OR (" + expression1 + " IS NULL AND " + expression2 + " IS NULL)))";
    }
}
