/*
 * Describes an ODBC import step that holds the data source type and name, a query statement and
 * credentials. Validation requires the source name and the statement. Description and
 * InputOutputDescription return null until the properties are valid. Parameter names come only
 * from the statement text. Save and ReadOverride store the name and statement as plain attributes,
 * which are written only when non-empty, and store the user name and password through the
 * encrypted-string helpers, each with its own pair of keys.
 */
namespace Morph.CSContracts.Transformations
{
	using Morph.CSContracts.Attributes;
	using Morph.CSContracts.Util;
	using Errors;
	using System.Collections.Generic;
	using System.Xml.Linq;
	using Morph.CSContracts.Documentation;

    /// <summary>
    /// Импортиране на данни от ОДБЦ хранилище.
    /// </summary>
	[HiddenFeature]
	[DisplayName("Import from ODBC data source")]
	[MiniHelp("Import tabular data from an ODBC data source. This transformation will be deprecated in future versions.")]
	[ActionCategory("Import", "Database")]
	[HelpTopic("importodbc")]
	public class ImportOdbcTransformation : ActionBase
	{
		/// <summary>
		/// Reads as User when its attribute is missing.
		/// </summary>
		private OdbcDataSourceType dataSourceType;

		private string dataSourceName = string.Empty;

		private string statement = string.Empty;

		private string userName = string.Empty;

		private string password = string.Empty;

		public ImportOdbcTransformation() : base(0, 1) {}

        /// <summary>
        /// Тип ОДБЦ хранилище.
        /// </summary>
		public OdbcDataSourceType DataSourceType
		{
			get { return dataSourceType; }
			set { dataSourceType = value; }
		}

		/// <summary>
		/// Gets or sets the data source name.
		/// </summary>
		/// <value>The data source name.</value>
		public string DataSourceName
		{
			get { return dataSourceName; }
			set { dataSourceName = value; }
		}

		/// <summary>
		/// Gets or sets the query to OBDC storage.
		/// </summary>
		/// <value>The statement.</value>
		public string Statement
		{
			get { return statement; }
			set { statement = value; }
		}

		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}		

		/// <summary>
		/// Validates the transformation.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">The error list.</param>		
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// Both the source name and the statement must be non-empty; each failure adds its own
			// error.
			ValidationUtil.ValidateRequiredStringProperty(res, DataSourceName, TPqpPjN.powSgpHw, false);
			ValidationUtil.ValidateRequiredStringProperty(res, Statement, TPqpPjN.yCKiGXOX, false);			
		}

		public override string Description
		{
			get
			{
                if (!ArePropertiesValid) return null;

                // Only the source name, in double quotes, appears in the short description.
                return TPqpPjN.TlnJrbpV + DataSourceName.InDoubleQuotes() + TPqpPjN.KCvVDRGR;
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				if (!ArePropertiesValid) return null;
                return new InputOutputDescription(TPqpPjN.cRUzTzsi, DataSourceName);
			}
		}
        
		public override void CollectParameterNames()
		{
			// Parameters are found by scanning the statement text; the source name and credentials
			// contribute none.
			RefParameterNames.AddRange(FSContracts.Syntax.CollectParamNamesFromText(Statement));
		}

		public override void ReadOverride(XElement data)
		{
			DataSourceType = data.GetXAttributeEnumValue<OdbcDataSourceType>(TPqpPjN.zMCIQJzA,
				OdbcDataSourceType.User);
			// Save omits an empty name or statement, so these attributes may be absent when the
			// data is read back.
			DataSourceName = data.GetXAttributeValue(TPqpPjN.gBglvQjS, true, false);
			Statement = data.GetXAttributeValue(TPqpPjN.yCKiGXOX, true, false);
			// User name and password are read with the same key pairs that Save passes to
			// AddEncryptedString.
			UserName = data.GetDecryptedString(TPqpPjN.HzRmMvgj, TPqpPjN.DLApgJtl);
			Password = data.GetDecryptedString(TPqpPjN.EfexiTat, TPqpPjN.aeUvaraR);
		}

		public override XElement Save(string name)
		{
			XElement result = base.Save(name);

			// The data source type is always written, while the name and statement are skipped
			// when empty.
			result.Add(new XAttribute(TPqpPjN.zMCIQJzA, DataSourceType));
			result.AddStringAttributeIfNotEmpty(TPqpPjN.gBglvQjS, DataSourceName);
			result.AddStringAttributeIfNotEmpty(TPqpPjN.yCKiGXOX, Statement);
			result.AddEncryptedString(TPqpPjN.HzRmMvgj, UserName, TPqpPjN.DLApgJtl);
			result.AddEncryptedString(TPqpPjN.EfexiTat, Password, TPqpPjN.aeUvaraR);
			return result;
		}

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
			step.Description.AddText(TPqpPjN.qEWXVFYQ);
			step.Description.AddFileName(DataSourceName);
			step.Description.AddText(TPqpPjN.ASSRArsQ + DataSourceType.GetEnumDescription().InDoubleQuotes() 
                + TPqpPjN.KCvVDRGR);
			step.AddParagraph(TPqpPjN.LtUQoPKk);
			// The statement is added as expression text in a paragraph of its own.
			step.Items.Add(new Paragraph(new ExpressionText(Statement)));
            
			// Only the user name is written into the documentation; the password is not.
			step.AddParagraph(TPqpPjN.VPJpPQkB + UserName + TPqpPjN.KCvVDRGR);            
        }        
	}
}
