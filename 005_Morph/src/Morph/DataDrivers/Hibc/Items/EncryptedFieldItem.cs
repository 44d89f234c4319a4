using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc.Items
{
    /// <summary>
    /// A column item that is written encrypted with the given setting; stored under the column's name.
    /// </summary>
    public class EncryptedFieldItem : ItemBase
    {
        public static string ItemType = "encrypted_column";

        public EncryptedFieldItem(CompressedFieldItem fieldItem, DatasetEncryptionSetting encryptionSetting)
            : base(fieldItem.Name, fieldItem.Field)
        {
            FieldItem = fieldItem;
            EncryptionSetting = encryptionSetting;
        }

        public override string Type => ItemType;

        public CompressedFieldItem FieldItem { get; }

        public DatasetEncryptionSetting EncryptionSetting { get; }
    }
}
