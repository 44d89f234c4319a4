/*
 * Wraps expression builders so that an error Cell among their arguments is returned in place of
 * the builder's result, using CellExpressions.PropagateError. The builder is always invoked first.
 * Its output is then nested inside one PropagateError per checked argument, with the last argument
 * innermost, so when several arguments are errors the first one's error wins. The public propagate
 * functions pick how many arguments to check from the mode's tag.
 */
using System.Linq.Expressions;

using Microsoft.FSharp.Core;

using C=Morph.DataServices.Expressions.Library.Compilation.CompileHelpers.CellExpressions;
using Morph.DataServices.Expressions.Library.Compilation.LanguageElements;

namespace Morph.DataServices.Expressions.Library.Compilation {
public static  class ErrorPropagation {
  
internal static Expression PropagateBinaryFirst<a,b,c>(FSharpFunc<a,FSharpFunc<b,c>> d,a f,b i) where a : Expression where c : Expression
  =>C.PropagateError(f,FSharpFunc<a,b>.InvokeFast<c>(d,f,i));

/// <summary>
/// i is checked on the inside and f on the outside, so when both are errors the result is f.
/// </summary>
internal static Expression PropagateBinaryBoth<a,b,c>(FSharpFunc<a,FSharpFunc<b,c>> d,a f,b i) where a : Expression where  b :Expression where c : Expression {
                                    var n =FSharpFunc<a,b>.InvokeFast<c>(d,f,i);
                                    return C.PropagateError(f,C.PropagateError(i,n));}

/// <summary>
/// The order runs from i outermost through j to n innermost.
/// </summary>
internal static Expression PropagateTernaryAll<a,b,c,d>(FSharpFunc<a, FSharpFunc<b,FSharpFunc<c, d>>> f, a i, b j,c n)
                                  where a : Expression where b : Expression where c : Expression where d : Expression {
                                                   var x=FSharpFunc<a,b>.InvokeFast<c,d>(f,i,j,n);
                                                   return C.PropagateError(i,C.PropagateError(j,C.PropagateError(n,x)));}

internal static Expression PropagateTernaryFirst<a,b,c,d>(FSharpFunc<a,FSharpFunc<b,FSharpFunc<c,d>>> f,a i,b j,c n) where a:Expression where d:Expression
     =>C.PropagateError(i,FSharpFunc<a,b>.InvokeFast<c,d>(f,i,j,n));

internal static Expression PropagateFunc<a,b>(FSharpFunc<a,b> c,a d) where a : Expression where b : Expression
     =>C.PropagateError(d,c.Invoke(d));

/// <summary>
/// Tag 1 skips the check, and every other tag checks arg.
/// </summary>
public static Expression propagateUnary<a>(PropagateErrorMode mode,FSharpFunc<a,Expression> expr,a arg) where a : Expression {
  if(mode.Tag==1){return expr.Invoke(arg);}
  var y=expr.Invoke(arg);
  return C.PropagateError(arg,y);
}

/// <summary>
/// Tag 1 checks nothing, tag 2 checks only arg1, and any other tag checks both arguments.
/// propagateTernary below uses the same scheme across all three arguments.
/// </summary>
public static Expression propagateBinary<a,b>(PropagateErrorMode mode,FSharpFunc<a,FSharpFunc<b,Expression>> expr, a arg1, b arg2) where a : Expression where b : Expression {
  if(mode.Tag==1){return FSharpFunc<a,b>.InvokeFast<Expression>(expr,arg1,arg2);}
  if(mode.Tag==2){var x=FSharpFunc<a,b>.InvokeFast<Expression>(expr,arg1,arg2);return C.PropagateError(arg1,x);}
  return PropagateBinaryBoth<a,b,Expression>(expr,arg1,arg2);
}

static public Expression propagateTernary<a,b,c>(PropagateErrorMode mode,FSharpFunc<a, FSharpFunc<b,FSharpFunc<c, Expression>>> expr, a arg1, b arg2, c arg3)
            where a : Expression where b : Expression where c : Expression {
  if(mode.Tag==1){return FSharpFunc<a,b>.InvokeFast<c,Expression>(expr,arg1,arg2,arg3);}
  if(mode.Tag==2){Expression x=FSharpFunc<a,b>.InvokeFast<c,Expression>(expr,arg1,arg2,arg3);return C.PropagateError(arg1,x);}
  return PropagateTernaryAll<a,b,c,Expression>(expr,arg1,arg2,arg3);
}
}
}
