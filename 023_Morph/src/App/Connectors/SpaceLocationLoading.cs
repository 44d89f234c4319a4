/*
 * Function objects used to load and save space locations as XML. LocationParser reads a location
 * element's Type attribute and builds the matching location object, LocationAdder collects
 * locations into a shared collection, and LocationXmlWriter writes them back under a parent
 * element. The remaining wrappers forward curried string functions of two or three arguments,
 * wrapping each partial application so every stage is again an F# function object.
 */
using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models.Spaces;

namespace App.Connectors
{
    internal static class SpaceLocationLoading
    {
        /// <summary>
        /// Forwards its one argument to the wrapped function and returns that result unchanged.
        /// </summary>
        internal sealed class ApplyStringFunction : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Inner;

            internal ApplyStringFunction(FSharpFunc<string, string> inner)
            {
                Inner = inner;
            }

            public override string Invoke(string value)
            {
                return Inner.Invoke(value);
            }
        }

        /// <summary>
        /// Two-argument form: f.Invoke(a).Invoke(b) ends in Inner.Invoke(a).Invoke(b), with the
        /// middle stage wrapped in ApplyStringFunction.
        /// </summary>
        internal sealed class CurriedStringFunction : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Inner;

            internal CurriedStringFunction(FSharpFunc<string, FSharpFunc<string, string>> inner)
            {
                Inner = inner;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                FSharpFunc<string, string> applied = Inner.Invoke(value);
                return new ApplyStringFunction(applied);
            }
        }

        internal sealed class StringFunctionWrapper : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Inner;

            internal StringFunctionWrapper(FSharpFunc<string, string> inner)
            {
                Inner = inner;
            }

            public override string Invoke(string value)
            {
                return Inner.Invoke(value);
            }
        }

        /// <summary>
        /// Same two-stage forwarding as CurriedStringFunction, but built from the three-argument
        /// wrapper below.
        /// </summary>
        internal sealed class CurriedStringFunctionWrapper : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Inner;

            internal CurriedStringFunctionWrapper(FSharpFunc<string, FSharpFunc<string, string>> inner)
            {
                Inner = inner;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                FSharpFunc<string, string> applied = Inner.Invoke(value);
                return new StringFunctionWrapper(applied);
            }
        }

        /// <summary>
        /// Three-argument form: applying a gives a CurriedStringFunctionWrapper, applying b gives a
        /// StringFunctionWrapper, and applying c calls the inner function with a, b and c.
        /// </summary>
        internal sealed class CurriedStringFunctionOuter : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
        {
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Inner;

            internal CurriedStringFunctionOuter(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> inner)
            {
                Inner = inner;
            }

            public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string value)
            {
                FSharpFunc<string, FSharpFunc<string, string>> applied = Inner.Invoke(value);
                return new CurriedStringFunctionWrapper(applied);
            }
        }

        internal sealed class LocationAdder : FSharpFunc<LocationBase, Unit>
        {
            /// <summary>
            /// Must be assigned before the first Invoke, since no constructor sets it and Add is
            /// called on it directly.
            /// </summary>
            public LocationsCollection locations;

            public override Unit Invoke(LocationBase item)
            {
                locations.Add(item);
                return null;
            }
        }

        internal sealed class LocationParser : FSharpFunc<XElement, LocationBase>
        {
            internal static readonly LocationParser Instance = new LocationParser();

            internal LocationParser()
            {
            }

            public override LocationBase Invoke(XElement xloc)
            {
                // The switch is exact and case-sensitive, so "localdrive" or a missing Type goes
                // to the default branch.
                string locationType = Helper.xattr(xloc, "Type");
                switch (locationType)
                {
                    case "LocalDrive":
                        // A local drive needs only the Drive value; a mapped drive reads its own
                        // fields from the whole element, and a public folder needs none.
                        return new LocationLocalDrive(Helper.xstr(xloc, "Drive"));
                    case "MappedDrive":
                        return LocationMappedDrive.NewFromXml(xloc);
                    case "PublicFolder":
                        return new LocationPublicFolder();
                    default:
                        // Any unknown type stops loading with an exception that names the type.
                        throw new Exception($"Space location type {locationType} is not supported");
                }
            }
        }

        internal sealed class LocationXmlWriter : FSharpFunc<LocationBase, Unit>
        {
            public XElement elem;

            internal LocationXmlWriter(XElement elem)
            {
                this.elem = elem;
            }

            public override Unit Invoke(LocationBase x)
            {
                // Each location becomes an element named Location and is appended in call order,
                // so the parent keeps the order in which locations are passed in.
                XElement location = x.ToXml("Location");
                elem.Add(location);
                return null;
            }
        }
    }
}
