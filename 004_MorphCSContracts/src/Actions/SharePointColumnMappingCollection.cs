/*
 * Keeps a collection of name pairs, checks it and records any problems in a given error
 * collection, and copies it by cloning each pair.
 */
using System.Collections.Generic;
using System.Linq;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;


namespace Morph.CSContracts.Actions
{
  public class SharePointColumnMappingCollection : NamePairCollection
  {

    public SharePointColumnMappingCollection() { }

    public SharePointColumnMappingCollection(IEnumerable<NamePair> items)
    {
      AddRange(items);
    }

    /// <summary>
    /// Problems are added to res instead of being thrown. An empty collection adds one problem and
    /// returns early, so the per-item and duplicate checks never run on it.
    /// </summary>
    public void ValidateProperties(ErrorCollection res, MetaDataset mds)
    {
      if (CollectionUtil.IsListNullOrEmpty(this))
      {
        res.Add(Problem.Assaftblr(16058607));
        return;
      }

      foreach (var item in this)
        ValidationUtil.ValidateRequiredStringProperty(res, item.Name2, Problem.Assaftblr(16001869), false);

      ValidationUtil.ValidateDuplicateNames(res, Names2, Problem.Assaftblr(16006466), false);

      // Column existence is checked against mds.Dataset only when MetaDataset.IsCalculated accepts
      // mds.
      if (MetaDataset.IsCalculated(mds))
        ValidationUtil.ValidateColumnsExistence(res, mds.Dataset, Names1, null);
    }

    public SharePointColumnMappingCollection Clone()
    {
      return new(this.Select(i => i.Clone()));
    }
  }
}
