/*
 * Filters and projects a dataset's fields by column name, using F# function objects and a lazy
 * sequence. FieldNameEnumerator walks Dataset.fields on demand and yields each Field.Name,
 * disposing the fields enumerator when the walk runs out or Close is called. The FSharpFunc
 * subclasses are single-argument functions over Field or string. They test equality or inequality
 * with one column name, reject fields whose name is in an F# list (FieldNotInNamesPredicate builds
 * a FieldNameMatcher for each field it tests), look a field up by name on a dataset, and upcast
 * Field to IField. All name tests call string.Equals(string, string), which is ordinal and
 * case-sensitive.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using System.Collections.Generic;
using Morph.FSContracts;

namespace Adapters
{
    internal static partial class ColumnFilterHelpers
    {
        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed partial class FieldNameEnumerator : GeneratedSequenceBase<string>
        {
            /// <summary>
            /// The dataset whose fields are walked; GetFreshEnumerator hands it to every new
            /// enumerator it builds.
            /// </summary>
            public Morph.FSContracts.Dataset @this;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<Morph.FSContracts.Field> @enum;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int state;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public string current;

            /// <summary>
            /// Returns 1 with current set to the next field's name, or 0 when the walk is over; for
            /// fields "a" and "b", the first call moves from state 0 to 2 and yields "a", the
            /// second stays in 2 and yields "b", and the third finds MoveNext false, disposes, sets
            /// state 3 and returns 0, as every later call does at once.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<string> next)
            {
                if (state == 3)
                {
                    current = null;
                    return 0;
                }
                if (state != 1)
                {
                    // Only state 0 takes a new enumerator; in state 2 the one already held is
                    // advanced.
                    if (state != 2)
                    {
                        @enum = ((IEnumerable<Morph.FSContracts.Field>)this.@this.fields).GetEnumerator();
                        state = 1;
                    }
                    if (@enum.MoveNext())
                    {
                        Morph.FSContracts.Field field = @enum.Current;
                        state = 2;
                        current = field.Name;
                        return 1;
                    }
                }
                // Reached when MoveNext is false or when the call arrives in state 1; state
                // becomes 3 before the disposal, so a later Close does not dispose the enumerator
                // again.
                state = 3;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Morph.FSContracts.Field>>(@enum);
                @enum = null;
                state = 3;
                current = null;
                return 0;
            }

            /// <summary>
            /// Ends the walk early; in states 1 and 2 it disposes the fields enumerator and moves
            /// to state 3. A disposal exception is kept, unwrapped if it is a
            /// RuntimeWrappedException, and rethrown only after the state has reached 3, so the
            /// loop cannot spin.
            /// </summary>
            public override void Close()
            {
                Exception error = null;
                while (state != 3)
                {
                    try
                    {
                        if (state != 0)
                        {
                            state = 3;
                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Morph.FSContracts.Field>>(@enum);
                        }
                        state = 3;
                        current = null;
                    }
                    catch (Exception ex)
                    {
                        error = ex is RuntimeWrappedException ? (Exception)((RuntimeWrappedException)ex).WrappedException : ex;
                    }
                }
                if (error != null)
                {
                    throw error;
                }
            }

            /// <summary>
            /// True only in states 1 and 2, while a fields enumerator may still be open and Close
            /// has work to do.
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    switch (state)
                    {
                        case 0:
                        case 3:
                            return false;
                        default:
                            return true;
                    }
                }
            }

            public override string LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.current;
                }
            }

            [DebuggerNonUserCode]
            public override IEnumerator<string> GetFreshEnumerator()
            {
                // Starts an independent walk over the same dataset with no enumerator and state 0,
                // so each enumeration begins again at the first field.
                return new ColumnFilterHelpers.FieldNameEnumerator(this.@this, null, 0, null);
            }
        }

        [Serializable]
        internal sealed class ColumnEqualsPredicate : FSharpFunc<Morph.FSContracts.Field, bool>
        {
            public string columnName;

            [DebuggerNonUserCode]
            internal ColumnEqualsPredicate(string columnName)
            {
                this.columnName = columnName;
            }

            /// <summary>
            /// Ordinal, case-sensitive match. A null Name matches only a null columnName.
            /// </summary>
            public override bool Invoke(Field x)
            {
                return string.Equals(x.Name, this.columnName);
            }
        }
        [Serializable]
        internal sealed class ColumnNameEqualsPredicate : FSharpFunc<Field, bool>
        {
            public string columnName;

            [DebuggerNonUserCode]
            internal ColumnNameEqualsPredicate(string columnName)
            {
                this.columnName = columnName;
            }

            /// <summary>
            /// Identical test to ColumnEqualsPredicate.Invoke.
            /// </summary>
            public override bool Invoke(Field x)
            {
                return string.Equals(x.Name, this.columnName);
            }
        }
        [Serializable]
        internal sealed class FieldByNameSelector : FSharpFunc<string, Field>
        {
            /// <summary>
            /// No constructor sets this, so it has to be assigned through the public field before
            /// Invoke runs; Invoke passes the name to its GetField unchanged.
            /// </summary>
            public Morph.FSContracts.Dataset @this;

            public override Morph.FSContracts.Field Invoke(string arg00)
            {
                return this.@this.GetField(arg00);
            }
        }
        [Serializable]
        internal sealed class FieldNameMatcher : FSharpFunc<string, bool>
        {
            public Field field;

            [DebuggerNonUserCode]
            internal FieldNameMatcher(Field field)
            {
                this.field = field;
            }

            /// <summary>
            /// Called by ListModule.TryFind on list entries in order until one returns true; the
            /// captured field's Name is the other side of the comparison.
            /// </summary>
            public override bool Invoke(string n)
            {
                return string.Equals(n, this.field.Name);
            }
        }
        [Serializable]
        internal sealed class FieldNotInNamesPredicate : FSharpFunc<Field, bool>
        {
            public FSharpList<string> names;

            [DebuggerNonUserCode]
            internal FieldNotInNamesPredicate(FSharpList<string> names)
            {
                this.names = names;
            }
            /// <summary>
            /// True when no entry of names equals x.Name, so an empty list keeps every field. The
            /// list is scanned once for each field tested.
            /// </summary>
            public override bool Invoke(Field x)
            {
                // TryFind gives null (None) when no entry matches; with names ["a"; "b"], a field
                // named "c" yields None and is kept (true), while a field named "b" yields Some
                // "b" and is dropped (false).
                return Microsoft.FSharp.Collections.ListModule.TryFind<string>(new ColumnFilterHelpers.FieldNameMatcher(x), this.names) == null;
            }
        }
        [Serializable]
        internal sealed class ColumnNameNotEqualsPredicate : FSharpFunc<Field, bool>
        {
            public string columnName;

            [DebuggerNonUserCode]
            internal ColumnNameNotEqualsPredicate(string columnName)
            {
                this.columnName = columnName;
            }

            /// <summary>
            /// Negation of the ordinal name match. A field with a null Name is kept unless columnName
            /// is also null.
            /// </summary>
            public override bool Invoke(Field c)
            {
                return !string.Equals(c.Name, this.columnName);
            }
        }
        [Serializable]
        internal sealed class FieldToIFieldConverter : FSharpFunc<Field, IField>
        {
            [DebuggerNonUserCode]
            internal FieldToIFieldConverter()
            {
            }

            /// <summary>
            /// Returns the same object typed as IField; it is a reference conversion, so nothing is
            /// converted or copied.
            /// </summary>
            public override Morph.FSContracts.IField Invoke(Field f)
            {
                return f;
            }
        }
    }
}
