/*
 * Describes a request to append one dataset file onto another: the target and appendix paths, an
 * append mode, and how the result is encrypted. The encryption choice is a small set of nested
 * descriptor classes, each of which turns itself into a DatasetEncryptionSetting.
 */
using Morph.DataDrivers.Hibc;
using Morph.CSContracts;


namespace Morph.Server.BusinessLogic.ComputingAgents.Models.DatasetOps;
  
public class DatasetAppendRequest
{
    public string TargetDsetFilePath { get; set; }
    public string AppendixDsetFilePath { get; set; }
    public DatasetEncryptionDescriptor EncryptionModeDescriptor { get; set; }
    public DatasetAppendMode AppendMode { get; set; }
}

/// <summary>
/// Each subclass maps to one setting: Full passes only its password, Columns passes its column
/// names with a password, and Disabled returns the shared DatasetEncryptionSetting.Disabled value.
/// </summary>
public abstract class DatasetEncryptionDescriptor
{
    public abstract DatasetEncryptionSetting ToEncryptionSetting();

    public class Full : DatasetEncryptionDescriptor
    {
        public string Password { get; set; }

        public Full(string password)
        {
            Password = password;
        }
        public override DatasetEncryptionSetting ToEncryptionSetting()
        {
            return new DatasetEncryptionSetting(Password);
        }
    }

    public class Columns : DatasetEncryptionDescriptor
    {
        public string[] ColumnNames { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The password parameter is nullable, so a Columns descriptor can hold column names with a
        /// null password, which ToEncryptionSetting passes on unchanged.
        /// </summary>
        public Columns(string[] columnNames, string? password)
        {
            ColumnNames = columnNames;
            Password = password;
        }

        public override DatasetEncryptionSetting ToEncryptionSetting()
        {
            return new DatasetEncryptionSetting(ColumnNames, Password);
        }
    }

    public class Disabled : DatasetEncryptionDescriptor
    {
        public override DatasetEncryptionSetting ToEncryptionSetting()
        {
            return DatasetEncryptionSetting.Disabled;
        }
    }
}
