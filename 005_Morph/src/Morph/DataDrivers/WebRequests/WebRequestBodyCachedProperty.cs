/*
 * Mirrors the request-body cases, with CachedProperty values in place of concrete paths, texts and
 * form pairs. The private constructor means only the nested classes can derive from this type, so
 * the cases are limited to Column, FileRawContent, Form, Json, MultipartFileForm and Nothing.
 * Column has no counterpart among the request-body cases, and there is no Text case here.
 */
#nullable disable
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Text;

namespace Morph.DataDrivers.WebRequests
{
    public abstract class WebRequestBodyCachedProperty
    {
        /// <summary>
        /// Only the nested classes below can call this constructor.
        /// </summary>
        private WebRequestBodyCachedProperty() { }


        public sealed class Column : WebRequestBodyCachedProperty
        {
            private readonly FSharpOption<Encoding> contentEncoding;
            private readonly CachedProperty cachedProperty;

            /// <summary>
            /// Neither the property nor the encoding is checked for null.
            /// </summary>
            public Column(CachedProperty cachedProperty, FSharpOption<Encoding> contentEncoding)
            {
                this.cachedProperty = cachedProperty;
                this.contentEncoding = contentEncoding;
            }

            public FSharpOption<Encoding> ContentEncoding => contentEncoding;
            public CachedProperty CachedProperty => cachedProperty;
        }
        public sealed class FileRawContent : WebRequestBodyCachedProperty
        {
            private readonly CachedProperty filePath;
            private readonly FSharpOption<Encoding> contentEncoding;

            public FileRawContent(CachedProperty filePath, FSharpOption<Encoding> contentEncoding)
            {
                // The file path property is required, unlike in the request-body FileRawContent
                // case.
                this.filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
                this.contentEncoding = contentEncoding;
            }

            public CachedProperty FilePath => filePath;
            public FSharpOption<Encoding> ContentEncoding => contentEncoding;
        }
        public sealed class Form : WebRequestBodyCachedProperty
        {
            private readonly List<Tuple<CachedProperty, CachedProperty>> formData;
            /// <summary>
            /// The list is stored without a null check, unlike the Json and MultipartFileForm
            /// cases.
            /// </summary>
            public Form(List<Tuple<CachedProperty, CachedProperty>> formData)
            {
                this.formData = formData;
            }
            public List<Tuple<CachedProperty, CachedProperty>> FormData => formData;
        }
        public sealed class Json : WebRequestBodyCachedProperty
        {
            private readonly FSharpOption<Encoding> contentEncoding;
            /// <summary>
            /// Each tuple pairs two cached properties, and the list keeps the order in which the
            /// pairs were given.
            /// </summary>
            private readonly List<Tuple<CachedProperty, CachedProperty>> jsonData;
            public Json(List<Tuple<CachedProperty, CachedProperty>> jsonData, FSharpOption<Encoding> contentEncoding)
            {
                this.jsonData = jsonData ?? throw new ArgumentNullException(nameof(jsonData));
                this.contentEncoding = contentEncoding;
            }
            public FSharpOption<Encoding> ContentEncoding => contentEncoding;
            public List<Tuple<CachedProperty, CachedProperty>> JsonData => jsonData;
        }
        public sealed class MultipartFileForm : WebRequestBodyCachedProperty
        {
            private readonly CachedProperty filePath;
            private readonly string fileFormFieldName;
            private readonly FSharpOption<Encoding> contentEncoding;
            private readonly List<Tuple<CachedProperty, CachedProperty>> formData;
            /// <summary>
            /// The file path, field name and form list are required; only the encoding may be
            /// absent.
            /// </summary>
            public MultipartFileForm(CachedProperty filePath, string fileFormFieldName, FSharpOption<Encoding> contentEncoding, List<Tuple<CachedProperty, CachedProperty>> formData)
            {
                this.filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
                this.fileFormFieldName = fileFormFieldName ?? throw new ArgumentNullException(nameof(fileFormFieldName));
                this.contentEncoding = contentEncoding;
                this.formData = formData ?? throw new ArgumentNullException(nameof(formData));
            }
            public CachedProperty FilePath => filePath;
            public string FileFormFieldName => fileFormFieldName;
            public FSharpOption<Encoding> ContentEncoding => contentEncoding;
            public List<Tuple<CachedProperty, CachedProperty>> FormData => formData;
        }
        public sealed class Nothing : WebRequestBodyCachedProperty
        {
            public Nothing()
            {
            }
        }
    }
}
