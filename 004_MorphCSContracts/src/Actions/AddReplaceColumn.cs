/*
 * Holds one target column for an action: either a new column to create or an existing one to
 * overwrite. It validates that choice and saves and reads it as two XML attributes.
 */
using System;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
	public class AddReplaceColumn
	{
		private ActionBase action;

		private string columnName = string.Empty;

		private bool isNewColumn = true;

		public AddReplaceColumn(ActionBase action)
		{
			SetAction(action);
		}

		public ActionBase Action
		{
			get
			{
				return action;
			}
		}

		private void SetAction(ActionBase value)
		{
			action = value;
		}

		public string ColumnName
		{
			get
			{
				return columnName;
			}
			set
			{
				columnName = value;
			}
		}

		public bool IsNewColumn
		{
			get
			{
				return isNewColumn;
			}
			set
			{
				isNewColumn = value;
			}
		}

		/// <summary>
		/// The required-name check always runs, but the other checks run only once the metadata is
		/// calculated. A new column must have a valid name that is not already in the dataset, and
		/// a duplicate adds an error and stops. An existing column must be present in the dataset.
		/// </summary>
		public void ValidateProperties(ErrorCollection res, MetaDataset metaDataset, string name)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, name);

			if (MetaDataset.IsCalculated(metaDataset))
			{
				if (IsNewColumn)
				{
					ValidationUtil.ValidateColumnName(res, ColumnName, name);
					if (ContractsUtil.ColumnExists(ColumnName, metaDataset.Dataset))
					{
						res.AddError(new DuplicateColumnError(ColumnName));
						return;
					}
				}
				else
				{
					ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, ColumnName);
				}
			}
		}

		public void Read(XElement data)
		{
			// IsNewColumn falls back to true when the attribute is absent.
			IsNewColumn = data.GetXAttributeBoolValue(dw.alr(14763360), true);
			ColumnName = data.GetXAttributeValue(dw.alr(14763378), true, false);
		}

		public XElement Save(string name)
		{
            XElement el = new XElement(name,
                XmlUtil.CreateAttribute(dw.alr(14763378), ColumnName),
                XmlUtil.CreateAttribute(dw.alr(14763360), IsNewColumn));
			return el;
		}

		public AddReplaceColumn Clone()
		{
			// Shallow copy, so the clone refers to the same action object.
			return (AddReplaceColumn)MemberwiseClone();
		}
	}
}
