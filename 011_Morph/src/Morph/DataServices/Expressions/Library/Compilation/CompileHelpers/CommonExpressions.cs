using System;
using System.Linq.Expressions;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Library.Compilation.CompileHelpers {
/// <summary>
/// Expression-tree building blocks that fold what is known when the tree is built: a constant test
/// picks its branch, constant operands of And and Or decide the result.
/// </summary>
public static class CommonExpressions {
  /// <summary>
  /// The value of a constant expression, looking through conversions; None for anything else.
  /// </summary>
  public static FSharpOption<object> extractConstantValue(Expression expression) {
    while (expression is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } convert)
      expression = convert.Operand;
    return expression is ConstantExpression constant ? FSharpOption<object>.Some(constant.Value) : null;
  }

  private static bool? ConstantBool(Expression expression) =>
    extractConstantValue(expression) is { } value && value.Value is bool b ? b : null;

  /// <summary>
  /// test ? ifTrue : ifFalse. A constant test forces only the branch it picks; otherwise both are
  /// forced and a conditional node is built.
  /// </summary>
  public static Expression Condition(Expression test, Lazy<Expression> ifTrue, Lazy<Expression> ifFalse) {
    switch (ConstantBool(test)) {
      case true:
        return LazyExtensions.Force(ifTrue);
      case false:
        return LazyExtensions.Force(ifFalse);
      default:
        return Expression.Condition(test, LazyExtensions.Force(ifTrue), LazyExtensions.Force(ifFalse));
    }
  }

  /// <summary>Short-circuit AND; a constant operand decides or drops out.</summary>
  public static Expression And(Expression left, Expression right) {
    bool? l = ConstantBool(left);
    bool? r = ConstantBool(right);
    if (l == false || r == false)
      return Expression.Constant(false);
    if (l == true)
      return right;
    if (r == true)
      return left;
    return Expression.AndAlso(left, right);
  }

  /// <summary>Short-circuit OR; a constant operand decides or drops out.</summary>
  public static Expression Or(Expression left, Expression right) {
    bool? l = ConstantBool(left);
    bool? r = ConstantBool(right);
    if (l == true || r == true)
      return Expression.Constant(true);
    if (l == false)
      return right;
    if (r == false)
      return left;
    return Expression.OrElse(left, right);
  }
}

/// <summary>
/// Builds the exceptions a compiled formula throws.
/// </summary>
public static class ExceptionExpressions {
  private static readonly System.Reflection.ConstructorInfo ExceptionWithMessage = typeof(Exception).GetConstructor(new[] { typeof(string) });

  /// <summary>
  /// new Exception(message); a cell message gives its content as the text.
  /// </summary>
  public static Expression NewException(Expression message) {
    Expression text = message.Type == typeof(string)
      ? message
      : Expression.Property(Expression.Convert(message, typeof(Morph.FSContracts.Cell)), nameof(Morph.FSContracts.Cell.Content));
    return Expression.New(ExceptionWithMessage, text);
  }
}
}
