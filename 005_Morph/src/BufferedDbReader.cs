using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.FSContracts;

/// <summary>
/// Reads a DbDataReader into one buffered column per field, keeping each field's CLR type so later
/// rows and the final column types use the same mapping.
/// </summary>
internal sealed class BufferedDbReader : IDisposable
{
	private readonly BufferedProtoColumn[] ProtoColumns;
	private readonly Type[] fieldTypes;
	private readonly BufferedProtoColumnsFactory factory;
	private readonly DateTimeOffsetConversionMode DateTimeOffsetConversionMode;

	public BufferedDbReader([NotNull] DbDataReader dataReader, DateTimeOffsetConversionMode dateTimeOffsetConversionMode)
	{
		if (dataReader == null) throw new ArgumentNullException(nameof(dataReader));

		var fieldCount = dataReader.FieldCount;
		fieldTypes = new Type[fieldCount];

		ProtoColumns = new BufferedProtoColumn[fieldCount];

		factory = BufferedProtoColumnsFactory.CreateWithDefaultProcessor();

		this.DateTimeOffsetConversionMode = dateTimeOffsetConversionMode;

		for (int i = 0; i < fieldCount; i++)
		{
			var name = dataReader.GetName(i);
			try
			{
				// Types are captured once from the first reader; AppendRows assumes every later
				// reader has the same field count and order.
				fieldTypes[i] = dataReader.GetFieldType(i);
			}
			catch (Exception ex)
			{
				throw new Exception("Exception occurred while running dataReader.GetFieldType() on column '" + name + "'", ex);
			}
			var metacolumn = new MetaColumn(name)
			{
				Format = TypeConverter.TypeToFormat(fieldTypes[i])
			};
			ProtoColumns[i] = factory.CreateProtoColumn(name, metacolumn);
		}
	}

	/// <summary>
	/// Row count is taken from the first column, which relies on every column getting exactly one
	/// entry (value, nothing or error) per row.
	/// </summary>
	public int RowCount() => ProtoColumns.Length > 0 ? ProtoColumns[0]?.Length ?? 0 : 0;

	public int ColumnCount() => ProtoColumns.Length;

	public void Dispose()
	{
		factory.Dispose();
	}

	public void AppendRows(SqlDialectBase sqlDialect, [NotNull] DbDataReader dbDataReader, CancellationToken cancellationToken)
	{
		var fieldCount = dbDataReader.FieldCount;

		while (dbDataReader.Read())
		{
			cancellationToken.ThrowIfCancellationRequested();

			for (int i = 0; i < fieldCount; i++)
			{
				try
				{
					// SQLite uses dynamic typing and can contain multiple data types per logical column.
					if (sqlDialect is SQLiteDialect)
					{
						ProtoColumns[i].AddObject(dbDataReader.GetValue(i), false, false, DateTimeOffsetConversionMode);
					}
					else
					{
						Populate(ProtoColumns[i], dbDataReader, fieldTypes[i], i, false, DateTimeOffsetConversionMode);
					}
				}
				catch (Exception ex)
				{
					// A failed cell is recorded as an error in its column instead of aborting,
					// which keeps all columns the same length.
					var message = TypeConverter.CreateErrorMessage(ex, dbDataReader, i);
					ProtoColumns[i].AddError(message);
				}
			}
		}
	}

	/// <summary>
	/// Populates the given column with the value read in from the dbDataReader. Based on
	/// the field type provided.
	/// </summary>
	private static void Populate(IProtoColumn column, [NotNull] DbDataReader dataReader, [NotNull] Type fieldType, int iCol, bool treatBlankAsNull, DateTimeOffsetConversionMode dateTimeOffsetConversionMode)
	{
		// DB nulls are checked first so the typed getters below are never called on a null value.
		if (dataReader.IsDBNull(iCol)) { column.AddNothing(); return; }

		if (fieldType == typeof(float))
		{
			var value = dataReader.GetFloat(iCol);
			column.AddFloat(value, false);
			return;
		}
		if (fieldType == typeof(double))
		{
			var value = dataReader.GetDouble(iCol);
			column.AddDouble(value, false);
			return;
		}
		if (fieldType == typeof(string))
		{
			var value = dataReader.GetString(iCol);

			// treatBlankAsNull is always false from AppendRows, so empty strings are stored as
			// text there.
			if (value == string.Empty && treatBlankAsNull)
			{
				column.AddNothing();
				return;
			}

			column.Add(value);
			return;
		}

		if (fieldType == typeof(DateOnly))
		{
			// oracle with ODP returns a DateOnly and we can have that encoded into the proto column directly
			column.AddDateOnly((DateOnly)dataReader.GetValue(iCol));
			return;
		}
		if (fieldType == typeof(DateTime))
		{
			// using dataReader.GetValue(...) returns a DateTime with Kind=Unset for Oracle
			// the Kind=Unset is a problem as we may try to convert to Local time which
			// may incorrectly change the Time value. The assumption being that the returned
			// DateTime value should be Utc or even better a DateTimeOffset
			column.AddDateTime(dataReader.GetDateTime(iCol));
			return;
		}

		if (fieldType == typeof(DateTimeOffset))
		{
			column.AddDateTimeOffset(dataReader.GetFieldValue<DateTimeOffset>(iCol), dateTimeOffsetConversionMode);
			return;
		}

		if (fieldType == typeof(int))
		{
			// Int32 values are widened to long so int and long columns share one representation.
			column.Add(dataReader.GetInt32(iCol));
			return;
		}
		if (fieldType == typeof(long))
		{
			column.Add(dataReader.GetInt64(iCol));
			return;
		}

		if (fieldType == typeof(BigInteger))
		{
			column.AddBigInteger((BigInteger)dataReader.GetValue(iCol), false);
			return;
		}

		if (fieldType == typeof(decimal))
		{
			column.Add(dataReader.GetDecimal(iCol));
			return;
		}


		if (fieldType == typeof(bool))
		{
			column.Add(dataReader.GetBoolean(iCol));
			return;
		}

		// postgres has byte, byte[], short, and ushort, int and uint, and long and ulong column types
		if (fieldType == typeof(byte) ||
			 fieldType == typeof(sbyte) ||
			 fieldType == typeof(short) ||
			 fieldType == typeof(ushort) ||
			 fieldType == typeof(uint) ||
			 fieldType == typeof(ulong))
		{
			var value = dataReader.GetValue(iCol);

			// all of these types are supported in the Cell.Number cell type
			column.Add(Convert.ToDecimal(value));
			return;
		}

		if (fieldType == typeof(byte[]))
		{
			column.AddError(OtherConstants.ByteArrayColumnTypeNotSupported);
			return;
		}

		// Any type not listed falls back to its string form.
		column.Add(dataReader.GetValue(iCol).ToString());
	}

	public Field[] BuildDataset(CancellationToken cancellationToken)
	{
		return factory.ToDataset(ProtoColumns, cancellationToken);
	}

	public DbDataset BuildDbDataset(CancellationToken cancellationToken)
	{
		var metaFields = BuildDataset(cancellationToken);
		// Column types come from the same fieldTypes array, so they line up by index with the
		// built fields.
		var colTypes = fieldTypes.Select((f, c) => new KeyValuePair<string, DbColumnType>(ProtoColumns[c].Name, TypeConverter.TypeToDbColumnType(fieldTypes[c]))).ToArray();
		return new DbDataset(new Dataset(metaFields), colTypes);
	}
}
