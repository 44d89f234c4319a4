using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// F# options (None is null) seen from C#: tests, construction from values that may be null or
    /// empty, and the usual match, map and bind.
    /// </summary>
    public static class OptionExt
    {
        public static bool IsSome<T>(this FSharpOption<T> option) => option != null;

        public static FSharpOption<T> None<T>() => null;

        public static FSharpOption<T> Some<T>(T value) => FSharpOption<T>.Some(value);

        public static bool IsNone<T>(this FSharpOption<T> option) => option == null;

        /// <summary>None for null, Some otherwise.</summary>
        public static FSharpOption<T> SomeIfNotNull<T>(this T value) => value == null ? null : FSharpOption<T>.Some(value);

        /// <summary>None for a Nullable without value, Some of the value otherwise.</summary>
        public static FSharpOption<T> SomeIfNotNullNullable<T>(this T? value) where T : struct
            => value.HasValue ? FSharpOption<T>.Some(value.Value) : null;

        public static FSharpOption<string> SomeIfNotNullOrEmptyString(this string value)
            => string.IsNullOrEmpty(value) ? null : FSharpOption<string>.Some(value);

        public static FSharpOption<string> SomeIfNotNullOrWhiteSpace(this string value)
            => string.IsNullOrWhiteSpace(value) ? null : FSharpOption<string>.Some(value);

        /// <summary>None for null, empty or white space; Some of the trimmed text otherwise.</summary>
        public static FSharpOption<string> SomeTrimmed(this string value)
            => string.IsNullOrWhiteSpace(value) ? null : FSharpOption<string>.Some(value.Trim());

        public static FSharpOption<TSeq> SomeIfNotNullOrEmptySequence<TSeq>(this TSeq value) where TSeq : System.Collections.IEnumerable
            => value == null || !value.Cast<object>().Any() ? null : FSharpOption<TSeq>.Some(value);

        public static TResult Match<T, TResult>(this FSharpOption<T> option, Func<T, TResult> onSome, Func<TResult> onNone)
            => option != null ? onSome(option.Value) : onNone();

        /// <summary>The match of a result: ok for an Ok result's value, error for an Error's.</summary>
        public static TResult Match<T, TError, TResult>(this FSharpResult<T, TError> result, Func<T, TResult> ok, Func<TError, TResult> error)
            => result.IsOk ? ok(result.ResultValue) : error(result.ErrorValue);

        public static System.Threading.Tasks.Task<TResult> MatchAsync<T, TResult>(this FSharpOption<T> option, Func<T, System.Threading.Tasks.Task<TResult>> onSome, Func<System.Threading.Tasks.Task<TResult>> onNone)
            => option != null ? onSome(option.Value) : onNone();

        /// <summary>The match with actions: one of the two runs.</summary>
        public static void MatchUnit<T>(this FSharpOption<T> option, Action<T> onSome, Action onNone)
        {
            if (option != null)
            {
                onSome(option.Value);
            }
            else
            {
                onNone();
            }
        }

        public static void MatchSome<T>(this FSharpOption<T> option, Action<T> some)
        {
            if (option != null)
            {
                some(option.Value);
            }
        }

        public static void MatchNone<T>(this FSharpOption<T> option, Action none)
        {
            if (option == null)
            {
                none();
            }
        }

        public static async System.Threading.Tasks.Task MatchSomeAsync<T>(this FSharpOption<T> option, Func<T, System.Threading.Tasks.Task> some)
        {
            if (option != null)
            {
                await some(option.Value);
            }
        }

        /// <summary>Like MatchSome, handing state to the action so it need not capture it.</summary>
        public static void MatchSomeState<T, TState>(this FSharpOption<T> option, TState state, Action<TState, T> some)
        {
            if (option != null)
            {
                some(state, option.Value);
            }
        }

        public static T DefaultValue<T>(this FSharpOption<T> option, T defaultValue) => option != null ? option.Value : defaultValue;

        /// <summary>The value, or an exception with the message for None.</summary>
        public static T ValueOrThrowException<T>(this FSharpOption<T> option, string message)
            => option != null ? option.Value : throw new Exception(message);

        public static string NoneAsEmptyString(this FSharpOption<string> option) => option != null ? option.Value : string.Empty;

        public static string AsNullableString(this FSharpOption<string> option) => option?.Value;

        public static T? AsNullable<T>(this FSharpOption<T> option) where T : struct => option != null ? option.Value : null;

        public static FSharpOption<TResult> OptionMap<T, TResult>(this FSharpOption<T> option, Func<T, TResult> map)
            => option != null ? FSharpOption<TResult>.Some(map(option.Value)) : null;

        public static TResult OptionMapWithDefault<T, TResult>(this FSharpOption<T> option, Func<T, TResult> map, TResult defaultValue)
            => option != null ? map(option.Value) : defaultValue;

        public static FSharpOption<TResult> OptionBind<T, TResult>(this FSharpOption<T> option, Func<T, FSharpOption<TResult>> bind)
            => option != null ? bind(option.Value) : null;

        /// <summary>Applies ok to an Ok result's value or error to an Error's.</summary>
        public static TResult Either<T, TError, TResult>(this FSharpResult<T, TError> result, Func<T, TResult> ok, Func<TError, TResult> error)
            => result.IsOk ? ok(result.ResultValue) : error(result.ErrorValue);

        /// <summary>The value of Some; on None the exception the factory gives is thrown.</summary>
        public static T ValueOrRaiseExceptionAction<T>(this FSharpOption<T> option, Func<Exception> exceptionFactory)
            => option != null ? option.Value : throw exceptionFactory();

        /// <summary>The value of Some; on None the exception given is thrown.</summary>
        public static T ValueOrRaiseException<T>(this FSharpOption<T> option, Exception exception)
            => option != null ? option.Value : throw exception;

        /// <summary>The text trimmed; null gives the empty text.</summary>
        public static string TrimmedOrEmptyString(this string value) => value?.Trim() ?? string.Empty;

        /// <summary>The value of an Ok result; an Error result throws its exception.</summary>
        public static T GetOrThrow<T>(this FSharpResult<T, Exception> result)
            => result.IsOk ? result.ResultValue : throw result.ErrorValue;

        /// <summary>Runs ok on an Ok result's value or error on an Error's.</summary>
        public static void EitherUnit<T, TError>(this FSharpResult<T, TError> result, Action<T> ok, Action<TError> error)
        {
            if (result.IsOk) ok(result.ResultValue); else error(result.ErrorValue);
        }

        /// <summary>Calls action with value unless value is null.</summary>
        public static void NullableObjectInvoke<T>(FSharpFunc<T, Unit> action, T value) where T : class
        {
            if (value != null)
            {
                action.Invoke(value);
            }
        }
    }
}
