/*
 * Builds the output field list for the delimited and fixed-width text split actions. It runs the
 * matching split driver over the action's first input dataset and reads the fields that driver
 * loads. Each field then goes through a resolver that checks its name against a set built from the
 * action, and either keeps the driver's field or rebuilds it with action.NewField.
 */
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Morph.Engine;
using System;
using System.Linq;

	static class SplitActionFields
	{
        /// <summary>
        /// If the name is in the set, the driver's field is returned unchanged. Otherwise NewField
        /// makes a new field with the same name and column, passing null for the remaining three
        /// arguments.
        /// </summary>
        internal static Field ResolveDelimitedField(SplitDelimitedTextAction action, System.Collections.Generic.HashSet<string> originalSchemaNames, Field field)
        {
            var name = field.Name;
            var alreadyExists = originalSchemaNames.Contains(name);
            if (alreadyExists) return field;
            return action.NewField(name, field.Column, null, null, null);
        }

        internal static Field[] GetDelimitedSplitFields(EvaluationContext context, SplitDelimitedTextAction action)
        {
            var sut = action;
            var originalSchemaNames = new System.Collections.Generic.HashSet<string>(action.FirstInput.Dataset.FieldNames);
            // When the original column is dropped, its name is removed from the set, so an output
            // field with that name is rebuilt through NewField.
            if (sut.KeepOriginalColumn){}else{originalSchemaNames.Remove(action.ColumnName);}
            var options = new Morph.DataDrivers.Text.DelimitedTextSplitDriverOptions(action);
            // The flag chooses the legacy driver when it is set and the newer driver otherwise.
            // Both paths resolve the loaded fields the same way.
            if (FeatureFlags.UseLegacyCsvParser){}else
            {
                var driver = new Morph.DataDrivers.Text.NewDelimitedTextSplitDriver(action.FirstInput.Dataset, options, context.CancellationToken);
                var newDsFields = driver.LoadDataset().Fields;
                // A null field array throws ArgumentNullException. An empty array gives an empty
                // result.
                if (newDsFields == null) throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                var resultFields = new Field[newDsFields.Length];
                for (int i = 0; i < resultFields.Length; i++)
                {
                    resultFields[i] = ResolveDelimitedField(action, originalSchemaNames, newDsFields[i]);
                }
                return resultFields;
            }
            {
                var driver = new Morph.DataDrivers.Text.DelimitedTextSplitDriver(action.FirstInput.Dataset, options, context.CancellationToken);
                var newDsFields = driver.LoadDataset().Fields;
                if (newDsFields == null) throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                var resultFields = new Field[newDsFields.Length];
                for (int i = 0; i < resultFields.Length; i++)
                {
                    resultFields[i] = ResolveDelimitedField(action, originalSchemaNames, newDsFields[i]);
                }
                return resultFields;
            }
        }

        /// <summary>
        /// The test is the reverse of ResolveDelimitedField: a name found in the set gets a new
        /// field from NewField, and any other name keeps the driver's field.
        /// </summary>
        internal static Field ResolveFixedWidthField(SplitFixedWidthTextAction action, System.Collections.Generic.HashSet<string> originalSchemaNames, Field field)
        {
            var name = field.Name;
            var alreadyExists = originalSchemaNames.Contains(name);
            if (alreadyExists){}else{
                return field;
            }
            return action.NewField(name, field.Column, null, null, null);
        }

        internal static Field[] GetFixedWidthSplitFields(EvaluationContext context, SplitFixedWidthTextAction action)
        {
            var sut = action;
            // This set holds the action's configured column names, not the input dataset's fields.
            var originalSchemaNames = new System.Collections.Generic.HashSet<string>(from c in action.Columns select c.Name);
            // Adding the remaining-symbols column name sends that output field through NewField as
            // well.
            if (sut.PutRemainingSymbolsIntoColumn)
            {
                var colName = action.RemainingSymbolsColumnName;
                originalSchemaNames.Add(colName);
            }
            var options = new Morph.DataDrivers.Text.FixedWidthTextSplitDriverOptions(action);
            var driver = new Morph.DataDrivers.Text.FixedWidthTextSplitDriver(options, action.FirstInput.Dataset, context.CancellationToken);
            var newDsFields = driver.LoadDataset().Fields;
            if (newDsFields == null) throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            var resultFields = new Field[newDsFields.Length];
            for (int i = 0; i < resultFields.Length; i++)
            {
                resultFields[i] = ResolveFixedWidthField(action, originalSchemaNames, newDsFields[i]);
            }
            return resultFields;
        }
	}
