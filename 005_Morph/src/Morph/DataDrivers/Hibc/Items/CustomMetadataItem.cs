/*
 * Holds a list of metadata key/value pairs as an item and turns them into fields through
 * CreateFieldsWithLen. The constructor stores the caller's list reference itself, so later changes
 * to that list show through CustomProperties. ToFields yields nothing, so CreateFieldsWithLen is
 * the only way this item produces fields.
 */
using System;
using System.Collections.Generic;
using Morph.FSContracts;
using System.Linq;

namespace Morph.DataDrivers.Hibc.Items
{
    public partial class CustomMetadataItem : ItemBase
    {
        public static string XmlRootElement = "CustomMetadata";
        public static string XmlRecord = "Record";
        public static string ItemType = "CustomMetadata";
        private List<MetaKeyValuePair> customProperties;

        /// <summary>
        /// The literal passed to the base matches both XmlRootElement and ItemType.
        /// </summary>
        public CustomMetadataItem(List<MetaKeyValuePair> data) : base("CustomMetadata", data, null)
        {
            Initialize(data);
        }

        public override string Type { get { return ItemType; } }

        /// <summary>
        /// Возвращает True, если у данного элемента свойство CustomProperties равно NULL или
        /// длина записанного массива в свойстве равна 0. В противном случае возвращает False.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return CustomProperties == null || CustomProperties.Count == 0;
            }


        }        

        public override Field[] ToFields()
        {
            // ! не поддержано !
            return Array.Empty<Field>();
        }

        /// <summary>
        /// A null list gives an empty array. Otherwise each pair becomes one field named by its
        /// key, holding a ConstantColumn built from len and the pair's value, plus a MetaColumn
        /// with the key and format hint. For example, two pairs with len 100 give two fields, each
        /// built with 100. Repeated keys are not merged and give repeated fields.
        /// </summary>
        public Field[] CreateFieldsWithLen(int len)
        {
           
            if (CustomProperties == null)
            {
                return Array.Empty<Field>();
            }

            return this.CustomProperties.Select(
                                   x => new Field(
                                            x.Key, 
                                            new ConstantColumn(len, x.Value),
                                            new MetaColumn(x.Key, x.FormatHint)
                                   )
            ).ToArray();
        }

        public List<MetaKeyValuePair> CustomProperties
        {
            get
            {
                return this.customProperties;
            }
        }

        private void Initialize(List<MetaKeyValuePair> data)
        {
            this.customProperties = data;
        }



    }
}
