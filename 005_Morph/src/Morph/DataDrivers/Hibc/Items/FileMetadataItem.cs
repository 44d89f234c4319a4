/*
 * Wraps a DatasetFileMetadata as an item and turns its key/value list into fields of a given
 * length. The field shape is the same as for custom metadata items. ToFields yields nothing, so
 * fields come only from CreateFieldsWithLen.
 */
using System;
using Morph.FSContracts;
using System.Linq;

namespace Morph.DataDrivers.Hibc.Items
{
    public class FileMetadataItem : ItemBase
    {
        public static string XmlRootElement = "FileMetadata";
        public static string ItemType = "FileMetadata";
        private DatasetFileMetadata fileMetadata;

        /// <summary>
        /// XmlRootElement is used as the base item name, and it matches ItemType.
        /// </summary>
        public FileMetadataItem(DatasetFileMetadata data) : base(XmlRootElement, data, null)
        {
            Initialize(data);
        }

        public override string Type { get { return FileMetadataItem.ItemType; } }

        public override Field[] ToFields()
        {
            // ! не поддержано !
            return Array.Empty<Field>();
        }

        /// <summary>
        /// Null metadata gives an empty array. Otherwise each entry of ToKeyValueList becomes one
        /// field, named by its key, with a ConstantColumn of length len and a MetaColumn carrying
        /// the format hint.
        /// </summary>
        public Field[] CreateFieldsWithLen(int len)
        {
            if (this.FileMetadata == null)
            {
                return Array.Empty<Field>();
            }

            return this.FileMetadata.ToKeyValueList().Select(
                                   x => new Field(
                                            x.Key,
                                            new ConstantColumn(len, x.Value),
                                            new MetaColumn(x.Key, x.FormatHint)
                                   )
            ).ToArray();

        }

        public DatasetFileMetadata FileMetadata
        {
            get
            {
                return this.fileMetadata;
            }
        }

        private void Initialize(DatasetFileMetadata data)
        {
            this.fileMetadata = data;
        }
    }
}
