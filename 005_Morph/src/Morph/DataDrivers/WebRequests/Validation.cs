using System;
using System.Collections.Concurrent;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Exceptions;
using Microsoft.FSharp.Core;

namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// Validation context for an F# class. It allows to store warnings (case of F#), but deal with return values differently.
    /// For example, a request warning can return a request with fewer columns, but the thread does not stop.
    /// Another example is that some warnings do not appear more than 1 times when validating a project
    /// </summary>
    public class WebRequestValidationContext
    {
        /// <summary>
        /// The concurrent dictionary lets requests validated on parallel threads add warnings to
        /// one context without locking.
        /// </summary>
        private ConcurrentDictionary<string, string> warnings = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Add a warning under a certian name
        /// </summary>
        public void AddSingleWarning(string name, string message)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (message == null) throw new ArgumentNullException(nameof(message));
            // TryAdd keeps the first message under a name, so a later warning with the same name
            // is dropped rather than overwriting it. This is what makes a warning appear once per
            // validation, even when several threads add it at the same time.
            warnings.TryAdd(name, message);
        }

        /// <summary>
        /// Get an array of warning messages
        /// </summary>
        public string[] GetWarnings()
        {
            // The order of the messages follows the dictionary's enumeration, not the order in
            // which they were added.
            return warnings.Select(a => a.Value).ToArray();
        }

        /// <summary>
        /// Get an array of warning objects
        /// </summary>
        public Warning[] GetWarningsAsObjects()
        {
            // Each message is wrapped in a new Warning, so the objects are rebuilt on every call.
            return warnings.Select(a => a.Value).Select(a => new Warning(a)).ToArray();
        }

        /// <summary>
        /// Hardcoded single warning names
        /// </summary>
        public static class OneTimeWarns
        {
            /// <summary>
            /// These names are the keys for AddSingleWarning, so each of these warnings is kept at
            /// most once per context.
            /// </summary>
            public const string ContentTypeWithoutContent = "contentTypeWithoutContent";
            public const string UrlValidation = "urlValidation";
        }

    }

    /// <summary>
    /// Generalized response mode
    /// </summary>
    public abstract class WebResponseModeSet
    {
        private readonly WebResponseMode _mode;
        /// <summary>
        /// The private constructor means only the nested Ignore, ReturnAsResult and SaveToFile
        /// classes can derive from this type, which keeps the set of modes closed.
        /// </summary>
        private WebResponseModeSet(WebResponseMode mode) => _mode = mode;
        /// <summary>
        /// Mode mirrors the concrete subclass, so a caller can switch on the enum instead of
        /// testing the type.
        /// </summary>
        public WebResponseMode Mode => _mode;

        /// <summary>
        /// Ignore = don't return / save response
        /// </summary>
        public sealed class Ignore : WebResponseModeSet
        {
            public Ignore() : base(WebResponseMode.Ignore)
            {

            }
        }

        /// <summary>
        /// Return response as table in addition to body in a dataframe
        /// </summary>
        public sealed class ReturnAsResult : WebResponseModeSet
        {
            private readonly bool _addRequestColumns;
            private readonly bool _addResponseDetailColumns;

            public bool AddRequestColumns => _addRequestColumns;
            public bool AddResponseDetailColumns => _addResponseDetailColumns;

            /// <summary>
            /// The two flags only control extra columns; the response body is returned whatever
            /// their values.
            /// </summary>
            public ReturnAsResult(bool addRequestColumns, bool addResponseDetailColumns) : base(WebResponseMode.ReturnAsResult)
            {
                _addRequestColumns = addRequestColumns;
                _addResponseDetailColumns = addResponseDetailColumns;
            }
        }

        /// <summary>
        /// Save response in a file
        /// </summary>
        public sealed class SaveToFile : WebResponseModeSet
        {
            private readonly string _folder;
            private readonly FSharpOption<string> _fileName;

            public string Folder => _folder;
            public FSharpOption<string> FileName => _fileName;

            /// <summary>
            /// Folder is required and is checked for null. A file name of None is allowed, and in
            /// that case this mode carries no file name.
            /// </summary>
            public SaveToFile(string folder, FSharpOption<string> fileName) : base(WebResponseMode.SaveToFile)
            {
                _folder = folder ?? throw new ArgumentNullException(nameof(folder));
                _fileName = fileName;
            }
        }
    }

    /// <summary>
    /// Generalized response mode to be populated
    /// </summary>
    public abstract class WebResponseModeSetCachedProperty
    {
        private readonly WebResponseMode _mode;
        /// <summary>
        /// This constructor is public, unlike the one in WebResponseModeSet, so this hierarchy is
        /// not closed to subclasses outside this file.
        /// </summary>
        public WebResponseModeSetCachedProperty(WebResponseMode mode) => _mode = mode;
        public WebResponseMode Mode => _mode;

        /// <summary>
        /// Ignore = don't return / save response
        /// </summary>
        public sealed class Ignore : WebResponseModeSetCachedProperty
        {
            public Ignore() : base(WebResponseMode.Ignore)
            {

            }
        }

        /// <summary>
        /// Return response as table in addition to body in a dataframe
        /// </summary>
        public sealed class ReturnAsResult : WebResponseModeSetCachedProperty
        {
            private readonly bool _addRequestColumns;
            private readonly bool _addResponseDetailColumns;

            public bool AddRequestColumns => _addRequestColumns;
            public bool AddResponseDetailColumns => _addResponseDetailColumns;

            public ReturnAsResult(bool addRequestColumns, bool addResponseDetailColumns) : base(WebResponseMode.ReturnAsResult)
            {
                _addRequestColumns = addRequestColumns;
                _addResponseDetailColumns = addResponseDetailColumns;
            }
        }

        /// <summary>
        /// Save response in a file
        /// </summary>
        public sealed class SaveToFile : WebResponseModeSetCachedProperty
        {
            private readonly CachedProperty _folder;
            private readonly FSharpOption<CachedProperty> _fileName;
            private readonly bool _useAutomaticFileNameGeneration;

            public CachedProperty Folder => _folder;
            public FSharpOption<CachedProperty> FileName => _fileName;
            public bool UseAutomaticFileNameGeneration => _useAutomaticFileNameGeneration;

            /// <summary>
            /// Folder and the file name are not null-checked here, unlike SaveToFile in
            /// WebResponseModeSet. UseAutomaticFileNameGeneration is stored apart from FileName, so
            /// both may be set at once.
            /// </summary>
            public SaveToFile(CachedProperty folder, FSharpOption<CachedProperty> fileName, bool useAutomaticFileNameGeneration) : base(WebResponseMode.SaveToFile)
            {
                _folder = folder;
                _fileName = fileName;
                _useAutomaticFileNameGeneration = useAutomaticFileNameGeneration;
            }

        }
    }

}
