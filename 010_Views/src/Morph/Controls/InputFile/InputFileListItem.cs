using Morph.CSContracts.Util;
using System;
using System.IO;


namespace Morph.Controls.InputFile
{
    // Used to show folder or file in InputFileControl.
    //
    // If FilePath is empty it means that the browse item should be shown.
    //
    internal class InputFileListItem
    {
        public string FilePath { get; private set; } = string.Empty;
        public string FileName { get; private set; } = string.Empty; // without extension
        public string Extension { get; private set; } = string.Empty; // file extension including dot

        // -- ctor --

        public InputFileListItem(string filePath, long size, DateTime modified)
        {
            // Name and extension are split from the path; for "a.csv" FileName is "a" and
            // Extension is ".csv".
            FilePath = filePath;
            FileName = Path.GetFileNameWithoutExtension(filePath);
            Extension = Path.GetExtension(filePath);
            Size = size;
            Modified = modified;
            SizeStr = ContractsUtil.FormatSizeInBytes(size);
            // Uses the current culture's default date and time format.
            ModifiedStr = Modified.ToString();
        }

        // -- ctor --
        //
        // This is used to show "item not found in list" message.
        //
        public InputFileListItem(string fileName)
        {
            FileName = Path.GetFileNameWithoutExtension(fileName);
            Extension = Path.GetExtension(fileName);
        }

        public long Size { get; private set; }
        public string SizeStr { get; private set; } = string.Empty;
        public DateTime Modified { get; private set; }
        public string ModifiedStr { get; private set; } = string.Empty;
        public string FileNameWithExtension 
        { 
            // Joins the parts back together: "a" plus ".csv" gives "a.csv".
            get { return  FileName + Extension;} 
        }
    }
}
