/*
 * Builds LINQ expression trees over Cell values for the expression compiler, and folds them to
 * constants when the argument is a constant Cell. Each helper first asks TryGetConstantCell
 * whether the argument's value is known at compile time. If it is, the helper answers from the
 * Cell's tag or payload. Otherwise it emits a call to a Cell member, fetched from the
 * CellReflectionCache tables by a key from KeyResolver.aop. The nested FSharpFunc classes are
 * callbacks handed to the F# option and lazy helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.FSharp.Core;

using fsOption=Microsoft.FSharp.Core.OptionModule;
using Cell = Morph.FSContracts.Cell;
using Morph.DataServices.Expressions.Library.Compilation.LanguageElements;
using Morph.DataServices;

namespace Morph.DataServices.Expressions.Library.Compilation.CompileHelpers {
public static class CellExpressions {
  public static Type cellType =>typeof(Cell);

  internal static Type TextType=>CellReflectionCache.TextType;
  internal static MethodInfo TextConversionMethod=>CellReflectionCache.TextConversionMethod;
  internal static Type NumberType=>CellReflectionCache.NumberType;
  internal static MethodInfo NumberConversionMethod=>CellReflectionCache.NumberConversionMethod;
  internal static Type BooleanType=>CellReflectionCache.BooleanType;
  internal static MethodInfo BooleanConversionMethod=>CellReflectionCache.BooleanConversionMethod;
  #region tables
  internal static IDictionary<string, MethodInfo> CellMethodsByName=>CellReflectionCache.CellMethodsByName;
  internal static Tuple<string,MethodInfo>[] CellMethodEntries=>CellReflectionCache.CellMethodEntries;
  internal static PropertyInfo[] CellProperties => CellReflectionCache.CellProperties;
  internal static Tuple<string,MethodInfo>[] CellMethodIndex=>CellReflectionCache.CellMethodIndex;
  /// <summary>
  /// This uses the dictionary indexer, so an unknown name throws instead of returning null;
  /// GetCellFactory works the same way.
  /// </summary>
  internal static MethodInfo GetCellMethod(string a) =>CellMethodsByName[a];

  internal static IDictionary<string, MethodInfo> CellFactoryByName=>CellReflectionCache.CellFactoryByName;
  internal static Tuple<string, MethodInfo>[] CellFactoryEntries => CellReflectionCache.CellFactoryEntries;
  internal static MethodInfo[] CellFactoryMethods => CellReflectionCache.CellFactoryMethods;
  internal static Tuple<string,MethodInfo>[] CellFactoryPairs=>CellReflectionCache.CellFactoryPairs;
  internal static MethodInfo GetCellFactory(string a) => CellFactoryByName[a];
   #endregion

    /// <summary>
    /// Returns an F# option in which null means None. extractConstantValue yields the boxed value
    /// only for a constant expression, and Map unboxes it to Cell through CellUnboxer, so any
    /// non-constant argument gives null.
    /// </summary>
    internal static FSharpOption<Cell> TryGetConstantCell(Expression a) =>fsOption.Map(new CellUnboxer(),CommonExpressions.extractConstantValue(a));
  
  /// <summary>
  /// A constant Number cell folds to Constant(true) and any other constant cell to Constant(false),
  /// so only a non-constant argument costs a runtime call. IsBoolean, IsText, IsNothing and IsError
  /// below follow the same pattern, each with its own tag and key.
  /// </summary>
  public static Expression IsNumber(Expression arg) {
    FSharpOption<Cell> tmp_=TryGetConstantCell(arg);
    if(tmp_!=null){FSharpOption<Cell> varup=tmp_;
    return varup.Value.Tag==Cell.Tags.Number ? Expression.Constant(true):Expression.Constant(false);}
    return Expression.Call(arg,CellMethodsByName[KeyResolver.aop(925086804)]);
  }

  public static Expression IsBoolean(Expression arg) {
    FSharpOption<Cell> tmp_=TryGetConstantCell(arg);
    if(tmp_!=null){FSharpOption<Cell> varup=tmp_;
    return varup.Value.Tag==Cell.Tags.Boolean ? Expression.Constant(true):Expression.Constant(false);}
    return Expression.Call(arg,CellMethodsByName[KeyResolver.aop(925086811)]);
  }

  public static Expression IsText(Expression arg){
    FSharpOption<Cell> tmp_=TryGetConstantCell(arg);
    if(tmp_!=null){FSharpOption<Cell> varup=tmp_;
    return varup.Value.Tag==Cell.Tags.Text ? Expression.Constant(true):Expression.Constant(false);}
    return Expression.Call(arg,CellMethodsByName[KeyResolver.aop(925086795)]);
  }

  public static Expression IsNothing(Expression arg) {
    FSharpOption<Cell> tmp_=TryGetConstantCell(arg);
    if(tmp_!=null){FSharpOption<Cell> varup=tmp_;
    return varup.Value.Tag==Cell.Tags.Nothing ? Expression.Constant(true):Expression.Constant(false);}
    return Expression.Call(arg,CellMethodsByName[KeyResolver.aop(925087160)]);
  }

  public static Expression IsError(Expression arg){
    FSharpOption<Cell> tmp_=TryGetConstantCell(arg);
    if(tmp_!=null){FSharpOption<Cell> varup=tmp_;
    return varup.Value.Tag==Cell.Tags.Error ? Expression.Constant(true):Expression.Constant(false);}
    return Expression.Call(arg,CellMethodsByName[KeyResolver.aop(925087144)]);
  }

  /// <summary>
  /// Only a constant whose tag is Number is folded to its decimal payload. A constant of any other
  /// tag falls through to the runtime path, so the cast to NumberType, and any failure of it,
  /// happens only when the compiled tree runs. Text and Boolean below work the same way.
  /// </summary>
  public static Expression Number(Expression arg) {
    FSharpOption<Cell> tmp_=TryGetConstantCell(arg);
    if(tmp_!=null){FSharpOption<Cell> varup=tmp_;
    if(varup.Value.Tag==Cell.Tags.Number){decimal ia=((Cell.Number)varup.Value).Item;return Expression.Constant(ia);}}
    return Expression.Call(Expression.Convert(arg,NumberType),NumberConversionMethod);
  }

  public static Expression Text(Expression arg) {
    FSharpOption<Cell> tmp_=TryGetConstantCell(arg);
    if(tmp_!=null){FSharpOption<Cell> varup=tmp_;
    if(varup.Value.Tag==Cell.Tags.Text){string ia=((Cell.Text)varup.Value).Item;return Expression.Constant(ia);}}
    return Expression.Call(Expression.Convert(arg,TextType),TextConversionMethod);
  }

  public static Expression Boolean(Expression arg) {
    FSharpOption<Cell> tmp_=TryGetConstantCell(arg);
    if(tmp_!=null){FSharpOption<Cell> varup=tmp_;
    if(varup.Value.Tag==Cell.Tags.Boolean){bool ia=((Cell.Boolean)varup.Value).Item;return Expression.Constant(ia);}}
    return Expression.Call(Expression.Convert(arg,BooleanType),BooleanConversionMethod);
  }

  /// <summary>
  /// A constant cell folds to its Content value whatever its tag; there is no tag check here as
  /// there is in Number.
  /// </summary>
  public static Expression Content(Expression arg) {
    FSharpOption<Cell> tmp_=TryGetConstantCell(arg);
    if(tmp_!=null){FSharpOption<Cell> varup=tmp_;Cell a=varup.Value;return Expression.Constant(a.Content);}
    return Expression.Call(arg,CellMethodsByName[KeyResolver.aop(925087134)]);
  }

  /// <summary>
  /// Nothing is folded here: the factory is always emitted as a static call on arg, so arg must
  /// already have the factory's parameter type. NewNumber and NewText are the same.
  /// </summary>
  public static Expression NewBoolean(Expression arg) {
    return Expression.Call(CellFactoryByName[KeyResolver.aop(925087116)],arg);
  }

  public static Expression NewNumber(Expression arg) {
    return Expression.Call(CellFactoryByName[KeyResolver.aop(925087229)],arg);
  }

  public static Expression NewText(Expression arg) {
    return Expression.Call(CellFactoryByName[KeyResolver.aop(925087213)],arg);
  }

    /// <summary>
    /// Returns one shared cached node rather than building a new one on each use.
    /// </summary>
    public static Expression NewNothing => CellReflectionCache.NothingConstant;
   

  /// <summary>
  /// The message is a plain string embedded as a constant, so the error text is fixed when the tree
  /// is built.
  /// </summary>
  public static Expression NewError(string errorText) {
    return Expression.Call(CellFactoryByName[KeyResolver.aop(925087187)],Expression.Constant(errorText));
  }

    /// <summary>
    /// With a constant arg the choice is made now: an error constant returns arg itself, any other
    /// constant returns expr unchanged, and no test enters the tree. Otherwise a runtime condition
    /// on IsError(arg) yields arg or expr, and its two branches are passed as F# lazies over the
    /// thunks below.
    /// </summary>
    public static Expression PropagateError(Expression arg, Expression expr) {
    FSharpOption<Cell> tmp_=TryGetConstantCell(arg);
    if(tmp_!=null){FSharpOption<Cell> varup=tmp_;return varup.Value.Tag==Cell.Tags.Error ? arg:expr;}
    return CommonExpressions.Condition(IsError(arg),Microsoft.FSharp.Control.LazyExtensions.Create(new ArgumentThunk(arg)),Microsoft.FSharp.Control.LazyExtensions.Create(new ExpressionThunk(expr)));
  }
            [Serializable]
            internal sealed class ArgumentThunk : FSharpFunc<Unit, Expression> {
               public Expression arg;
               [DebuggerNonUserCode]
               internal ArgumentThunk(Expression a) {arg=a;}
               public override Expression Invoke(Unit a) {return arg;}
            }

            [Serializable]
            internal sealed class ExpressionThunk : FSharpFunc<Unit, Expression> {
               public Expression expr;
               [DebuggerNonUserCode]
               internal ExpressionThunk(Expression a) {expr=a;}
               public override Expression Invoke(Unit a) {return expr;}
            }

            
            [Serializable]
            internal sealed class CanReadPredicate : FSharpFunc<PropertyInfo, bool> {
               [DebuggerNonUserCode]
               internal CanReadPredicate() {}
               public override bool Invoke(PropertyInfo a) {return a.CanRead;}
            }

            [Serializable]
            internal sealed class CellUnboxer : FSharpFunc<object, Cell> {
               [DebuggerNonUserCode]
               internal CellUnboxer() {}
               public override Cell Invoke(object a) {return Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<Cell>(a);}
            }
}
}
