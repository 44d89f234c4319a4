/*
 * Describes a server user picked in one of three ways: an explicit user id with a display name,
 * the name of a parameter, or a column whose first value supplies the name. Type decides which
 * field counts. Validation, name collection, XML read and save, text output and materialization
 * all switch on it and ignore the other fields. Materialize turns the setting into a
 * MaterializedServerUser, yielding Nobody, Explicit or AsUsername from the parameter values and
 * dataset metadata the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
	/// <summary>
	/// User associated with the SFTP server session.
	/// </summary>
	public class ServerUserDefinition : IXmlPersistable
	{
		private ServerUserDefinitionType type;

		/// <summary>
		/// Server user definition type.
		/// </summary>
		public ServerUserDefinitionType Type
		{
			get => type;
			set => type = value;
		}

		private string userId;

		public string UserId
		{
			get => userId;
			set => userId = value;
		}

		private string userDisplayName = string.Empty;

		public string UserDisplayName
		{
			get => userDisplayName;
			set => userDisplayName = value;
		}

		private string parameterName = string.Empty;

		public string ParameterName
		{
			get => parameterName;
			set => parameterName = value;
		}

		private string columnName = string.Empty;

		public string ColumnName
		{
			get => columnName;
			set => columnName = value;
		}


		/// <summary>
		/// Each access builds a fresh instance: an explicit definition with no user id. IsSome
		/// returns false for it and Materialize maps it to Nobody.
		/// </summary>
		public static ServerUserDefinition None => new ServerUserDefinition
		{
			Type = ServerUserDefinitionType.Explicit,
			UserId = null,
			UserDisplayName = string.Empty,
		};

		/// <summary>
		/// Collects referenced column names into names list.
		/// </summary>
		/// <param name="names">Column names collection.</param>
		public void CollectColumnNames(List<string> names)
		{
			// Only the first-value mode refers to a column, so the other modes add nothing to
			// names.
			if (Type == ServerUserDefinitionType.FirstValue)
			{
				names.Add(ColumnName);
			}
		}

		/// <summary>
		/// Collects referenced parameter names into names list.
		/// </summary>
		/// <param name="names">Parameter names collection.</param>
		public void CollectParameterNames(List<string> names)
		{
			if (Type == ServerUserDefinitionType.Parameter)
			{
				names.Add(ParameterName);
			}
		}

		public bool ValidateProperties(ErrorCollection res, string fieldName,
			ParameterCollection parameters, MetaDataset metaDataset = null)
		{
			switch (Type)
			{
				// An explicit user needs no checks, even with no id set.
				case ServerUserDefinitionType.Explicit:
					return true;
				case ServerUserDefinitionType.Parameter:
					return ValidationUtil.ValidateRequiredParameterProperty(res, ParameterName,
						"Specify server user as parameter name", parameters);
				case ServerUserDefinitionType.FirstValue:
					// A missing column name fails at once. The column is looked up in the dataset
					// only when MetaDataset.IsCalculated holds for the metadata.
					if (!ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Specify column name for server username",
						false))
					{
						return false;
					}
					if (MetaDataset.IsCalculated(metaDataset))
					{
						ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, ColumnName);
					}
					break;
			}
			return true;
		}

		public void Read(XElement data)
		{
			// Explicit is the fallback when the Type attribute is missing. Only the attributes of
			// the chosen mode are read, so fields of the other modes keep their current values.
			Type = data.GetXAttributeEnumValue("Type", ServerUserDefinitionType.Explicit);
			switch (Type)
			{
				case ServerUserDefinitionType.Explicit:
					UserId = data.GetXAttributeValue("Id", true);
					UserDisplayName = data.GetXAttributeValue("DisplayName", true);
					break;
				case ServerUserDefinitionType.Parameter:
					ParameterName = data.GetXAttributeValue("ParameterName", true);
					break;
				case ServerUserDefinitionType.FirstValue:
					ColumnName = data.GetXAttributeValue("ColumnName", true);
					break;
			}
		}

		public XElement Save(string name)
		{
			var result = new XElement(name);
			result.Add(XmlUtil.CreateAttribute("Type", Type));
			switch (Type)
			{
				case ServerUserDefinitionType.Explicit:
					// An empty or null id or display name is left out, so None saves as a bare
					// Type attribute.
					if (!string.IsNullOrEmpty(UserId))
					{
						result.Add(XmlUtil.CreateAttribute("Id", UserId));
					}
					if (!string.IsNullOrEmpty(UserDisplayName))
					{
						result.Add(XmlUtil.CreateAttribute("DisplayName", UserDisplayName));
					}
					break;
				case ServerUserDefinitionType.Parameter:
					result.Add(XmlUtil.CreateAttribute("ParameterName", ParameterName));
					break;
				case ServerUserDefinitionType.FirstValue:
					result.Add(XmlUtil.CreateAttribute("ColumnName", ColumnName));
					break;
			}

			return result;
		}

		public ServerUserDefinition Clone()
		{
			// MemberwiseClone copies each field, and all of them are an enum or strings.
			return (ServerUserDefinition)MemberwiseClone();
		}

		protected bool Equals(ServerUserDefinition other)
		{
			// UserDisplayName takes no part in equality, and GetHashCode combines the same four
			// members, so equal instances hash alike.
			return Type == other.Type && UserId == other.UserId && ParameterName == other.ParameterName &&
				ColumnName == other.ColumnName;
		}

		public string ToString(string wrap = "")
		{
			switch (Type)
			{
				case ServerUserDefinitionType.Explicit:
					// The display name wins unless it is null. Wrap is put around the result only
					// in this mode.
					return $"{wrap}{UserDisplayName ?? UserId}{wrap}";
				case ServerUserDefinitionType.Parameter:
					return ContractsUtil.ParameterName(ParameterName);
				case ServerUserDefinitionType.FirstValue:
					return $"the first value in " + ContractsUtil.ColumnName(ColumnName);
			}
			return string.Empty;
		}

		/// <summary>
		/// Transforms the user into a canonical username.
		/// </summary>
		/// <returns>
		/// Materialized server user.
		/// </returns>
		public MaterializedServerUser Materialize(ParameterCollection parameters, ModelMetaDataset metaDataset)
		{
			// Explicit is settled first: an empty or null id yields Nobody, and any other id
			// yields Explicit carrying it.
			switch (Type)
			{
				case ServerUserDefinitionType.Explicit:
					if (string.IsNullOrEmpty(UserId))
					{
						return new MaterializedServerUser.Nobody();
					}
					return new MaterializedServerUser.Explicit(UserId);
			}

			string userName = string.Empty;
			switch (Type)
			{
				case ServerUserDefinitionType.Parameter:
					if (!string.IsNullOrEmpty(ParameterName))
					{
						var parameter = parameters.FindByName(ParameterName);
						if (parameter == null)
						{
							// A parameter name that matches no parameter in the collection is an
							// error, not an empty user.
							throw new Exception("Cannot materialize parameter " + ParameterName);
						}
						// Text parameters give their evaluated text, and other evaluated
						// parameters give their value as a string. A parameter that is not
						// evaluated leaves userName empty, so the result is an AsUsername holding
						// an empty string.
						if (parameter.IsEvaluatedText)
						{
							userName = parameter.EvaluatedTextValue;
						}
						else if (parameter.IsEvaluated)
						{
							userName = parameter.EvaluatedValueToString();
						}
					}
					else
						throw new Exception("Please specify user parameter name.");
					break;
				case ServerUserDefinitionType.FirstValue:
					if (!string.IsNullOrEmpty(ColumnName))
					{
						var cell = MetaDataset.GetFirstValue(metaDataset, ColumnName);
						// A first cell with no value gives an empty user name rather than an
						// error.
						userName = cell.IsNothing ? string.Empty : cell.ToString();
					}
					else
						throw new Exception("Please specify user source column name.");
					break;
			}
			return new MaterializedServerUser.AsUsername(userName);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((ServerUserDefinition)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Each step multiplies by 397 and XORs in the next member's hash, with null
				// counting as 0. Unchecked lets the product wrap on overflow instead of throwing.
				int hashCode = (int)Type;
				hashCode = (hashCode * 397) ^ (UserId != null ? UserId.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (ParameterName != null ? ParameterName.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (ColumnName != null ? ColumnName.GetHashCode() : 0);
				return hashCode;
			}
		}

		/// <summary>
		/// False only for an explicit definition with no id, the same case Materialize turns into
		/// Nobody.
		/// </summary>
		public bool IsSome() => Type != ServerUserDefinitionType.Explicit ||
			!string.IsNullOrEmpty(UserId);

		/// <summary>
		/// Server user definition that represents a certain user.
		/// </summary>
		public abstract class MaterializedServerUser
		{
			/// <summary>
			/// Server definition as username.
			/// </summary>
			public class AsUsername : MaterializedServerUser
			{
				private readonly string userName;

				/// <summary>
				/// Creates new instance of the class.
				/// </summary>
				/// <param name="userName">Server username.</param>
				public AsUsername(string userName)
				{
					this.userName = userName;
				}

				/// <summary>
				/// Server username.
				/// </summary>
				public string UserName => userName;
			}

			/// <summary>
			/// Explicit user ID.
			/// </summary>
			public class Explicit : MaterializedServerUser
			{
				private readonly string userId;

				/// <summary>
				/// Creates new instance of the class.
				/// </summary>
				/// <param name="userId">External user ID.</param>
				public Explicit(string userId)
				{
					this.userId = userId;
				}

				/// <summary>
				/// External user ID.
				/// </summary>
				public string UserId => userId;
			}

			/// <summary>
			/// Server definition without an associated enduser.
			/// </summary>
			public class Nobody : MaterializedServerUser
			{

			}
		}
	}
}
