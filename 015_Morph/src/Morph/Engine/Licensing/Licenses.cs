/*
 * Defines the licensing data kept in memory: a customer record with value equality and ordering,
 * and an abstract license with plus, professional and server variants. Each license carries
 * feature flags and customer details. The plus variant adds a version, and the professional and
 * server variants add an expiration date. Every variant declares its own customerInfo field in
 * addition to the inherited one, so GetCustomer and FindCustomer read different fields.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;

namespace Morph.Engine.Licensing
{
	[CompilationMapping(SourceConstructFlags.Module)]
	internal static class Licenses
	{
		/// <summary>
		/// Immutable-by-convention record of three strings, compared and hashed field by field so
		/// it can serve as a key or be sorted.
		/// </summary>
		[Serializable]
		[CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
		internal sealed class CustomerInfo : IEquatable<CustomerInfo>, IComparable<CustomerInfo>, IStructuralComparable, IStructuralEquatable, IComparable
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal string Name;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal string Company;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal string Email;

			internal CustomerInfo(string name, string company, string email)
			{
				this.Name = name;
				this.Company = company;
				this.Email = email;
			}

			internal string GetName()
			{
				return Name;
			}

			internal string GetCompany()
			{
				return Company;
			}

			internal string GetEmail()
			{
				return Email;
			}

			public override string ToString()
			{
				// Builds an F# printf format from the string dw.alp returns for a fixed number and
				// applies it to this record.
				return ExtraTopLevelOperators.PrintFormatToString((PrintfFormat<FSharpFunc<CustomerInfo, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<CustomerInfo, string>, Unit, string, string, CustomerInfo>(dw.alp(266767766))).Invoke(this);
			}

			/// <summary>
			/// Orders ordinally by Name, then Company, then Email, stopping at the first
			/// difference; for example Name "a" against "b" returns a negative value without
			/// looking at Company.
			/// </summary>
			public int CompareTo(CustomerInfo that)
			{
				if (this != null)
				{
					if (that != null)
					{
						int result;
						if ((result = string.CompareOrdinal(Name, that.Name)) != 0)
						{
							return result;
						}
						int result2;
						if ((result2 = string.CompareOrdinal(Company, that.Company)) != 0)
						{
							return result2;
						}
						return string.CompareOrdinal(Email, that.Email);
					}
					// A non-null record sorts after null.
					return 1;
				}
				if (that != null)
				{
					return -1;
				}
				return 0;
			}

			public int CompareTo(object obj)
			{
				// Passing an object that is not a CustomerInfo throws InvalidCastException from
				// the cast.
				return CompareTo((CustomerInfo)obj);
			}

			public int CompareTo(object obj, IComparer comp)
			{
				CustomerInfo customerInfo = (CustomerInfo)obj;
				if (this != null)
				{
					if ((CustomerInfo)obj != null)
					{
						int result;
						if ((result = string.CompareOrdinal(Name, customerInfo.Name)) != 0)
						{
							return result;
						}
						int result2;
						if ((result2 = string.CompareOrdinal(Company, customerInfo.Company)) != 0)
						{
							return result2;
						}
						return string.CompareOrdinal(Email, customerInfo.Email);
					}
					return 1;
				}
				if ((CustomerInfo)obj != null)
				{
					return -1;
				}
				return 0;
			}

			/// <summary>
			/// Mixes the fields in reverse order (Email, Company, Name), so records equal under
			/// Equals hash equally.
			/// </summary>
			public int GetHashCode(IEqualityComparer comp)
			{
				if (this != null)
				{
					int num = 0;
					string text = Email;
					// Each step adds the field's hash, or 0 for null, plus shifted copies of the
					// running value, then adds a fixed constant; starting from 0, the first step
					// gives the constant plus Email's hash.
					num = -1640531527 + ((text?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
					text = Company;
					num = -1640531527 + ((text?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
					text = Name;
					return -1640531527 + ((text?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
				}
				return 0;
			}

			public sealed override int GetHashCode()
			{
				return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			}

			/// <summary>
			/// Ordinal, case-sensitive equality of all three fields; two null fields count as
			/// equal.
			/// </summary>
			public bool Equals(CustomerInfo obj)
			{
				if (this != null)
				{
					if (obj != null)
					{
						if (string.Equals(Name, obj.Name))
						{
							if (string.Equals(Company, obj.Company))
							{
								return string.Equals(Email, obj.Email);
							}
							return false;
						}
						return false;
					}
					return false;
				}
				if (obj != null)
				{
					return false;
				}
				return true;
			}

			public bool Equals(object obj, IEqualityComparer comp)
			{
				if (this != null)
				{
					CustomerInfo customerInfo = obj as CustomerInfo;
					if (customerInfo != null)
					{
						if (string.Equals(Name, customerInfo.Name))
						{
							if (string.Equals(Company, customerInfo.Company))
							{
								return string.Equals(Email, customerInfo.Email);
							}
							return false;
						}
						return false;
					}
					return false;
				}
				// A null record equals only null; any object that is not a CustomerInfo gives
				// false above.
				return obj == null;
			}

			/// <summary>
			/// Uses empty strings rather than nulls, so the getters never return null for such a
			/// record.
			/// </summary>
			internal static CustomerInfo CreateEmpty()
			{
				return new CustomerInfo(string.Empty, string.Empty, string.Empty);
			}

			public sealed override bool Equals(object obj)
			{
				if (obj is CustomerInfo that)
				{
					return Equals(that);
				}
				return false;
			}
		}

		/// <summary>
		/// Holds the state shared by all variants; both fields are set directly, since no
		/// constructor assigns them.
		/// </summary>
		[Serializable]
		[AbstractClass]
		[CompilationMapping(SourceConstructFlags.ObjectType)]
		internal abstract class License
		{
			internal LicenseFeatures features;

			internal CustomerInfo customerInfo;

			internal CustomerInfo GetCustomer()
			{
				return customerInfo;
			}

			internal LicenseFeatures GetFeatures()
			{
				return features;
			}
		}

		[Serializable]
		[CompilationMapping(SourceConstructFlags.ObjectType)]
		internal sealed class PlusLicense : License
		{
			internal Version version;

			/// <summary>
			/// Hides License.customerInfo; FindCustomer returns this field, while the inherited
			/// GetCustomer still returns the base field.
			/// </summary>
			internal CustomerInfo customerInfo;

			internal CustomerInfo FindCustomer()
			{
				return customerInfo;
			}

			internal Version GetVersion()
			{
				return version;
			}
		}

		[Serializable]
		[CompilationMapping(SourceConstructFlags.ObjectType)]
		internal sealed class ProfessionalLicense : License
		{
			/// <summary>
			/// Only stored and returned here; no comparison against the current time is made in
			/// this type.
			/// </summary>
			internal DateTime expirationDate;

			internal CustomerInfo customerInfo;

			internal CustomerInfo FindCustomer()
			{
				return customerInfo;
			}

			internal DateTime GetExpirationDate()
			{
				return expirationDate;
			}
		}

		[Serializable]
		[CompilationMapping(SourceConstructFlags.ObjectType)]
		internal sealed class ServerLicense : License
		{
			internal DateTime expirationDate;

			/// <summary>
			/// Hides License.customerInfo, as in the other variants, so set this one for
			/// FindCustomer to return it.
			/// </summary>
			internal CustomerInfo customerInfo;

			internal CustomerInfo FindCustomer()
			{
				return customerInfo;
			}

			internal DateTime GetExpirationDate()
			{
				return expirationDate;
			}
		}
	}
}
