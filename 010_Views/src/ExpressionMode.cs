/// <summary>
/// Two expression modes: WriteExpression (zero, the default) and GenerateExpression.
/// </summary>
public enum ExpressionMode
{
	WriteExpression,
	GenerateExpression
}
