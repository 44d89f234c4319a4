/*
 * Holds an email attachment as a file name and a content stream; the fields are internal, so the
 * public surface offers only getters.
 */
using System;
using System.IO;
using Microsoft.FSharp.Collections;
using Morph.FSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Serialization;
using Morph.CSContracts.Util;
using Morph.CSContracts.Logging;

namespace Morph.Engine
{
    [Serializable]
    public class EmailAttachment
    {
        internal Stream stream;
        internal string name;

        public string Name
        {
            get { return name; }
        }

        public Stream Content
        {
            get { return stream; }
        }
    }
}
