/*
 * These are F# function objects, each subclassing FSharpFunc, that move job data between objects
 * and XML and pass curried calls through a chain of stages. JobParameterXmlWriter turns each
 * parameter into a "parameter" element, and JobParameterXmlReader reads such elements back into a
 * JobParameterCollection. XElementAppender attaches built elements to a parent. Three factories
 * build run-time-limit objects from an element, and WrapTaskRunTimeLimit widens their result type
 * to TaskRunTimeLimitBase. Each curried adapter applies its inner function to one argument and
 * wraps the result in the next adapter, so every argument of a multi-argument call passes through
 * in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Scheduler;

namespace JobDeduplication
{
    /// <summary>
    /// These function objects capture a list when constructed and act on that same instance each
    /// time they are invoked.
    /// </summary>
    internal static class ConcurrentListClosures
    {
        [Serializable]
        internal sealed class ListClearer<T> : FSharpFunc<Unit, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public List<T> objectArg;

            [DebuggerNonUserCode]
            internal ListClearer(List<T> list)
            {
                this.objectArg = list;
            }

            /// <summary>
            /// Returns null because F# represents the Unit value as null in .NET.
            /// </summary>
            public override Unit Invoke(Unit unitVar0)
            {
                // This empties the captured list in place, so every other holder of the same List
                // reference also sees it empty.
                objectArg.Clear();
                return null;
            }
        }

        [Serializable]
        internal sealed class ConcurrentListItemGetter<T> : FSharpFunc<int, T>
        {
            /// <summary>
            /// Holds the list whose _storage field is indexed on each call.
            /// </summary>
            public ConcurrentList<T> @this;

            [DebuggerNonUserCode]
            internal ConcurrentListItemGetter(ConcurrentList<T> list)
            {
                this.@this = list;
            }

            public override T Invoke(int i)
            {
                // The index goes straight to the _storage indexer with no offset or translation.
                return this.@this._storage[i];
            }
        }
    }

    internal static class JobXmlConverters
    {
        /// <summary>
        /// FSharpFunc is a class, so a FSharpFunc&lt;XElement, T&gt; is not a
        /// FSharpFunc&lt;XElement, TaskRunTimeLimitBase&gt;. This wrapper lets a factory such as
        /// CancelAfterRunTimeFactory.Instance be used where the base result type is expected.
        /// </summary>
        internal static FSharpFunc<XElement, TaskRunTimeLimitBase> WrapTaskRunTimeLimit<T>(FSharpFunc<XElement, T> fn) where T : TaskRunTimeLimitBase
        {
            return new TaskRunTimeLimitAdapter<T>(fn);
        }

        /// <summary>
        /// This is the first of four stages for a string -&gt; int -&gt; int -&gt; string -&gt;
        /// Unit function. A full call f "a" 1 2 "x" runs four Invoke calls: this one, then
        /// CurriedIntAdapter, then CurriedSecondIntAdapter, then CurriedFinalAdapter.
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringAdapter : FSharpFunc<string, FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>>> Inner;

            [DebuggerNonUserCode]
            internal CurriedStringAdapter(FSharpFunc<string, FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> Invoke(string value)
            {
                // The inner function is applied here, at the first argument, so any work it does
                // during partial application happens before the later arguments are supplied.
                var clo4 = Inner.Invoke(value);
                return new CurriedIntAdapter(clo4);
            }
        }

        [Serializable]
        internal sealed class CurriedIntAdapter : FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> Inner;

            [DebuggerNonUserCode]
            internal CurriedIntAdapter(FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// This is the second stage. It applies the first int and wraps the remainder for the
            /// second int.
            /// </summary>
            public override FSharpFunc<int, FSharpFunc<string, Unit>> Invoke(int value)
            {
                var clo6 = Inner.Invoke(value);
                return new CurriedSecondIntAdapter(clo6);
            }
        }

        [Serializable]
        internal sealed class CurriedSecondIntAdapter : FSharpFunc<int, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<string, Unit>> Inner;

            [DebuggerNonUserCode]
            internal CurriedSecondIntAdapter(FSharpFunc<int, FSharpFunc<string, Unit>> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// This is the third stage. It applies the second int and leaves only the final string
            /// argument.
            /// </summary>
            public override FSharpFunc<string, Unit> Invoke(int value)
            {
                var clo8 = Inner.Invoke(value);
                return new CurriedFinalAdapter(clo8);
            }
        }

        [Serializable]
        internal sealed class CurriedFinalAdapter : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> Inner;

            [DebuggerNonUserCode]
            internal CurriedFinalAdapter(FSharpFunc<string, Unit> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// The last stage forwards the string and returns the inner function's Unit result
            /// unchanged.
            /// </summary>
            public override Unit Invoke(string stderr)
            {
                return Inner.Invoke(stderr);
            }
        }

        [Serializable]
        internal sealed class JobParameterXmlReader : FSharpFunc<XElement, Unit>
        {
            public JobParameterCollection jobParameters;

            [DebuggerNonUserCode]
            internal JobParameterXmlReader(JobParameterCollection jobParameters)
            {
                this.jobParameters = jobParameters;
            }

            /// <summary>
            /// This is the inverse of JobParameterXmlWriter. The "value" attribute becomes the
            /// first JobParameter constructor argument and "type" the second, and the third is
            /// always string.Empty. If either attribute is missing, Attribute returns null and
            /// reading .Value throws NullReferenceException, so nothing is added for that element.
            /// </summary>
            public override Unit Invoke(XElement xelem)
            {
                jobParameters.Add(new JobParameter(xelem.Attribute(XName.Get("value")).Value, xelem.Attribute(XName.Get("type")).Value, string.Empty));
                return null;
            }
        }

        [Serializable]
        internal sealed class JobParameterXmlWriter : FSharpFunc<JobParameter, XElement>
        {
            [DebuggerNonUserCode]
            internal JobParameterXmlWriter()
            {
            }

            /// <summary>
            /// The writer holds no state, so one shared instance serves every call.
            /// </summary>
            internal static readonly JobParameterXmlWriter Instance = new JobParameterXmlWriter();

            public override XElement Invoke(JobParameter arg)
            {
                // _name goes to the "value" attribute and _value to "type". If either is null,
                // SetAttributeValue removes that attribute, and the reader then fails on the
                // element.
                var v = arg._value;
                var value = arg._name;
                var element = new XElement(XName.Get("parameter"));
                element.SetAttributeValue(XName.Get("value"), value);
                element.SetAttributeValue(XName.Get("type"), v);
                return element;
            }
        }

        [Serializable]
        internal sealed class XElementAppender : FSharpFunc<XElement, Unit>
        {
            /// <summary>
            /// This is the parent element that receives each child passed to Invoke.
            /// </summary>
            public XElement xpar;

            [DebuggerNonUserCode]
            internal XElementAppender(XElement xpar)
            {
                this.xpar = xpar;
            }

            public override Unit Invoke(XElement arg)
            {
                // LINQ to XML clones an element that already has a parent when it is added. A
                // child taken from another tree is therefore copied here, not moved.
                xpar.Add(arg);
                return null;
            }
        }

        [Serializable]
        internal sealed class TaskRunTimeLimitAdapter<T> : FSharpFunc<XElement, TaskRunTimeLimitBase> where T : TaskRunTimeLimitBase
        {
            /// <summary>
            /// This is the typed factory whose result is returned as TaskRunTimeLimitBase.
            /// </summary>
            public FSharpFunc<XElement, T> Function;

            [DebuggerNonUserCode]
            internal TaskRunTimeLimitAdapter(FSharpFunc<XElement, T> fn)
            {
                this.Function = fn;
            }

            public override TaskRunTimeLimitBase Invoke(XElement _arg)
            {
                return Function.Invoke(_arg);
            }
        }

        /// <summary>
        /// This three-string chain follows the same staging pattern. Each Invoke applies one string
        /// and wraps the result, ending in StringIdentityAdapter, which supplies the third string
        /// and returns the final string.
        /// </summary>
        [Serializable]
        internal sealed class ThreeStringCurrier : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Inner;

            [DebuggerNonUserCode]
            internal ThreeStringCurrier(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string input)
            {
                var clo2 = Inner.Invoke(input);
                return new TwoStringCurrier(clo2);
            }
        }

        [Serializable]
        internal sealed class TwoStringCurrier : FSharpFunc<string, FSharpFunc<string, string>> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> Inner;

            [DebuggerNonUserCode]
            internal TwoStringCurrier(FSharpFunc<string, FSharpFunc<string, string>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<string, string> Invoke(string input)
            {
                var clo3 = Inner.Invoke(input);
                return new StringIdentityAdapter(clo3);
            }
        }

        [Serializable]
        internal sealed class StringIdentityAdapter : FSharpFunc<string, string> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> Inner;

            [DebuggerNonUserCode]
            internal StringIdentityAdapter(FSharpFunc<string, string> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// The input goes to the inner function, and whatever that function returns comes back
            /// unchanged.
            /// </summary>
            public override string Invoke(string input)
            {
                return Inner.Invoke(input);
            }
        }

        [Serializable]
        internal sealed class NoLimitRunTimeFactory : FSharpFunc<XElement, TaskRunTimeNoLimit>
        {
            [DebuggerNonUserCode]
            internal NoLimitRunTimeFactory()
            {
            }

            internal static readonly NoLimitRunTimeFactory Instance = new NoLimitRunTimeFactory();

            /// <summary>
            /// The element is ignored, and each call builds a new TaskRunTimeNoLimit.
            /// </summary>
            public override TaskRunTimeNoLimit Invoke(XElement _arg)
            {
                return new TaskRunTimeNoLimit();
            }
        }

        [Serializable]
        internal sealed class CancelAfterRunTimeFactory : FSharpFunc<XElement, TaskRunTimeCancelAfter>
        {
            [DebuggerNonUserCode]
            internal CancelAfterRunTimeFactory()
            {
            }

            internal static readonly CancelAfterRunTimeFactory Instance = new CancelAfterRunTimeFactory();

            public override TaskRunTimeCancelAfter Invoke(XElement xelem)
            {
                // Only the first "timespan" child is read. If there is none, Element returns null,
                // and that null is passed to TaskTimeSpan.NewFromXml as it is.
                var               arg = xelem.Element(XName.Get("timespan"));
                var o                 = TaskTimeSpan.NewFromXml(arg);
                var tartim            = new TaskRunTimeCancelAfter(o);
                return tartim;
            }
        }

        [Serializable]
        internal sealed class FailAfterRunTimeFactory : FSharpFunc<XElement, TaskRunTimeFailAfter>
        {
            [DebuggerNonUserCode]
            internal FailAfterRunTimeFactory()
            {
            }

            internal static readonly FailAfterRunTimeFactory Instance = new FailAfterRunTimeFactory();

            /// <summary>
            /// This matches CancelAfterRunTimeFactory except for the type constructed, so the same
            /// "timespan" child layout must be present for a fail-after limit.
            /// </summary>
            public override TaskRunTimeFailAfter Invoke(XElement xelem)
            {
                var               arg = xelem.Element(XName.Get("timespan"));
                var o                 = TaskTimeSpan.NewFromXml(arg);
                var tartim            = new TaskRunTimeFailAfter(o);
                return tartim;
            }
        }
    }
}
