/*
 * Models a request body as one of several nested sealed cases: raw file content, URL-encoded form,
 * JSON, multipart file form, text, or no body. Consumers tell the cases apart by type and read
 * each case's read-only fields. Most cases carry an optional encoding, as an F# option, next to
 * their content.
 */
#nullable disable
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using System.Text;

namespace Morph.DataDrivers.WebRequests
{
    public abstract class WebRequestBody
    {
        /// <summary>
        /// The constructor is protected, so the nested cases and any subclass can derive from this
        /// type, but it cannot be created directly.
        /// </summary>
        protected WebRequestBody() { }
        public sealed class FileRawContent : WebRequestBody
        {
            private readonly string filePath;
            private readonly FSharpOption<Encoding> contentEncoding;

            /// <summary>
            /// Neither argument is checked, so the file path may be null here.
            /// </summary>
            public FileRawContent(string filePath, FSharpOption<Encoding> contentEncoding)
            {
                this.filePath = filePath;
                this.contentEncoding = contentEncoding;
            }

            public string FilePath => filePath;
            public FSharpOption<Encoding> ContentEncoding => contentEncoding;
        }
        public sealed class Form : WebRequestBody
        {
            private readonly UrlParametersDictionary formData;
            public Form(UrlParametersDictionary formData)
            {
                // Form data must not be null, though it may be empty.
                this.formData = formData ?? throw new ArgumentNullException(nameof(formData));
            }
            public UrlParametersDictionary FormData => formData;
        }
        public sealed class Json : WebRequestBody
        {
            private readonly FSharpOption<Encoding> contentEncoding;
            /// <summary>
            /// Maps each JSON property name to its cell, which JsonBodyContentFormatter writes as
            /// one member per entry.
            /// </summary>
            private readonly Dictionary<string, Morph.FSContracts.Cell> jsonData;
            public Json(Dictionary<string, Morph.FSContracts.Cell> jsonData, FSharpOption<Encoding> contentEncoding)
            {
                this.jsonData = jsonData ?? throw new ArgumentNullException(nameof(jsonData));
                this.contentEncoding = contentEncoding;
            }
            public FSharpOption<Encoding> ContentEncoding => contentEncoding;
            public Dictionary<string, Morph.FSContracts.Cell> JsonData => jsonData;
        }
        public sealed class MultipartFileForm : WebRequestBody
        {
            private readonly FormDataCollection formData;
            private readonly string filePath;
            private readonly string fileFormFieldName;
            private readonly FSharpOption<Encoding> contentEncoding;
            /// <summary>
            /// The field name and form data are required, but the file path is stored unchecked.
            /// </summary>
            public MultipartFileForm(string filePath, string fileFormFieldName, FSharpOption<Encoding> contentEncoding, FormDataCollection formData)
            {
                this.filePath = filePath;
                this.fileFormFieldName = fileFormFieldName ?? throw new ArgumentNullException(nameof(fileFormFieldName));
                this.contentEncoding = contentEncoding;
                this.formData = formData ?? throw new ArgumentNullException(nameof(formData));
            }
            public FormDataCollection FormData => formData;
            public string FilePath => filePath;
            public string FileFormFieldName => fileFormFieldName;
            public FSharpOption<Encoding> ContentEncoding => contentEncoding;
        }
        public sealed class Nothing : WebRequestBody
        {
            public Nothing()
            {
            }
        }
        public sealed class Text : WebRequestBody
        {
            private readonly FSharpOption<Encoding> contentEncoding;
            private readonly string content;
            /// <summary>
            /// Content is not checked, so a null text body can be built.
            /// </summary>
            public Text(string content, FSharpOption<Encoding> contentEncoding)
            {
                this.content = content;
                this.contentEncoding = contentEncoding;
            }
            public FSharpOption<Encoding> ContentEncoding => contentEncoding;
            public string Content => content;
        }
    }
}
