/*
 * Builds the dataset a chart displays from a chart action's input fields. getData gathers the
 * category column, each series column and, for sort-column sorting, a sort column into a dataset
 * whose fields take the names from the chart's column-name mappings. It aggregates that dataset
 * with the mapped category column as its sort column list and compresses each result column in
 * parallel. It then orders rows by a field chosen from the category's sort type and keeps only
 * rows whose category value has a Tag above 1. getMapping and getField turn lookup failures into
 * messages that name the missing column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Charting;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.Engine
{
  //
  //  Chart action
  //
  internal static class ChartOld
  {
    /// <summary>
    /// Looks up the mapped name for an (object, property-name) pair. Any exception from the lookup
    /// is replaced: categories and series get a message naming their column, and any other object
    /// gets a generic one.
    /// </summary>
    internal static string getMapping(Dictionary<Tuple<object, string>, string> mapping, object o, string a)
    {
      try
      {
        return mapping[new Tuple<object, string>(o, a)];
      }
      catch (Exception)
      {
        Category category = o as Category;
        if (category != null)
        {
          throw new Exception(string.Format("Chart action expects column name '{0}', but this column was not defined in the current data source.", category.ColumnName));
        }
        Series series = o as Series;
        if (series != null)
        {
          throw new Exception(string.Format("Chart action expects column name '{0}', but this column was not defined in the current data source.", series.ColumnName));
        }
        throw new Exception("Expected Chart Category or Chart Series");
      }
    }

    /// <summary>
    /// Finds the field by its source name and returns a new Field under the mapped name, built from
    /// that field's Column and MetaColumn.
    /// </summary>
    internal static Field getField(Field[] inputFields, string a, string mappedName)
    {
      try
      {
        Field field = DatasetModule.SelectField(a, inputFields);
        return new Field(mappedName, field.Column, field.MetaColumn);
      }
      catch (Exception)
      {
        throw new Exception(string.Format("Could not map '{0}' to an input dataset field", a));
      }
    }

    /// <summary>
    /// NoAggregation is handled the same as Sum, and any value other than the three listed throws.
    /// </summary>
    internal static Aggregation convertAggregation(SeriesAggregation a)
    {
      switch (a)
      {
        case SeriesAggregation.NoAggregation:
          return Aggregation.Sum;
        case SeriesAggregation.Sum:
          return Aggregation.Sum;
        case SeriesAggregation.Average:
          return Aggregation.Average;
        default:
          throw new Exception("Data aggregation type not supported");
      }
    }

    /// <summary>
    /// Fields come in a fixed order: category, then each series in chart order, then the sort
    /// column only for CategorySortColumn. The method is a lazy iterator, so mapping errors surface
    /// only when the Dataset enumerates it.
    /// </summary>
    private static IEnumerable<Field> returnDataFieldSet(Field[] inputFields, ChartCore chart,
      Dictionary<Tuple<object, string>, string> mapping, Category category)
    {
      yield return getField(inputFields, category.ColumnName, getMapping(mapping, category, nameof(Category.ColumnName)));
      foreach (Series series in chart.Series)
      {
        yield return getField(inputFields, series.ColumnName, getMapping(mapping, series, nameof(Series.ColumnName)));
      }
      if (category.SortType == CategorySortType.CategorySortColumn)
      {
        yield return getField(inputFields, category.SortColumnName, getMapping(mapping, category, nameof(Category.SortColumnName)));
      }
    }

    internal static Field[] getData(EvaluationContext context, ChartAction action)
    {
      Field[] inputFields = action.Properties.Item2;
      CancellationToken token = context.CancellationToken;
      ChartCore chart = action.Chart.Core;
      Dictionary<Tuple<object, string>, string> mapping = chart.ColumnNameMappings;
      // Only the first category is used, and an empty Categories collection throws here.
      Category category = chart.Categories[0];

      Dataset returnDataset = new Dataset(returnDataFieldSet(inputFields, chart, mapping, category));

      IEnumerable<string> sortColumns = new List<string> { getMapping(mapping, category, nameof(Category.ColumnName)) };

      IEnumerable<AggregateColumn> outputSeries = chart.Series
        .Select(a => new AggregateColumn(getMapping(mapping, a, nameof(Series.ColumnName)), convertAggregation(a.Aggregation)));

      IEnumerable<AggregateColumn> newAggregateColumnOrdering;
      switch (category.SortType)
      {
        case CategorySortType.CategorySortColumn:
          // The sort-column aggregate is placed ahead of the series aggregates, mirroring the
          // field order from returnDataFieldSet.
          newAggregateColumnOrdering = new[]
          {
            new AggregateColumn(getMapping(mapping, category, nameof(Category.SortColumnName)), category.SortColumnAggregation)
          }.Concat(outputSeries);
          break;
        default:
          newAggregateColumnOrdering = outputSeries;
          break;
      }

      AggregateColumnCollection newAggregateColumnCollection = new AggregateColumnCollection(newAggregateColumnOrdering);
      // Identity converter that ignores the format and returns each field unchanged.
      FSharpFunc<ColumnFormat, FSharpFunc<Field, Field>> keepColumn =
        FSharpFunc<ColumnFormat, FSharpFunc<Field, Field>>.FromConverter(_ => FSharpFunc<Field, Field>.FromConverter(column => column));
      var aggregated = Morph.DataServices.Aggregate.Execute(returnDataset,
        Aggregate.fromCollection(newAggregateColumnCollection), sortColumns, token, keepColumn);
      // Each field returned by Aggregate has its Column replaced in place by the compressed
      // column.
      Field[] aggregatedFields = ArrayModule.Parallel.Map(FSharpFunc<Field, Field>.FromConverter(a =>
      {
        a.Column = Morph.FSContracts.Compression.compressColumn(false, token, a.Column);
        return a;
      }), aggregated.Item2);

      string sortFieldName;
      switch (category.SortType)
      {
        case CategorySortType.CategoryName:
          sortFieldName = getMapping(mapping, category, nameof(Category.ColumnName));
          break;
        // SeriesName and CategorySortColumn both sort on the mapped SortColumnName.
        case CategorySortType.SeriesName:
          sortFieldName = getMapping(mapping, category, nameof(Category.SortColumnName));
          break;
        case CategorySortType.CategorySortColumn:
          sortFieldName = getMapping(mapping, category, nameof(Category.SortColumnName));
          break;
        default:
          sortFieldName = Helper.systemfail<string>("Sort type not found");
          break;
      }

      Sorting.SortField[] sortFields = Sorting.GetSortFields(aggregatedFields, new[]
      {
        new Tuple<string, SortTypes.SortOrder>(sortFieldName, Sort.from(category.SortOrder))
      });
      // When GetSortFields returns an empty array, rows keep their order. For example, three rows
      // give [0, 1, 2]. This branch reads aggregatedFields[0], so at least one aggregated field
      // must exist.
      int[] finalSort = sortFields != null && sortFields.Length == 0
        ? Enumerable.Range(0, aggregatedFields[0].Column.Length).ToArray()
        : Sorting.GetSortVector(token, sortFields);

      Field dimension;
      try
      {
        dimension = DatasetModule.SelectField(getMapping(mapping, category, nameof(Category.ColumnName)), aggregatedFields);
      }
      catch (Exception)
      {
        throw new Exception(string.Format("Requested field '{0}' not in the chart dataset", sortFieldName));
      }

      // Filters the sorted indices against the mapped category field, then builds every aggregated
      // field in that filtered order.
      return DatasetModule.Build(token, finalSort.Where(index => dimension[index].Tag > 1).ToArray(), aggregatedFields);
    }
  }
}
