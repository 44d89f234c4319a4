/*
 * Wraps a typified item as a path, and adds path-specific validation on top of the general item
 * checks.
 */
using System;
using System.IO;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions
{
  /// <summary>
  /// A typified item that can be attached to a PathParameter instance
  /// and related PathParameterEditControl.
  /// It can be a series of text characters or a parameters.
  /// </summary>
  public class TypifiedPath : TypifiedItem
  {
    /// <summary>
    /// The TypifiedPathType value is cast through int to TypifiedItemType, so the two enums must
    /// keep matching numeric values.
    /// </summary>
    public TypifiedPath(TypifiedPathType type = TypifiedPathType.Path) : base((TypifiedItemType) (int) type) {}

    public TypifiedPath(TypifiedPathType type, string value) : base((TypifiedItemType) (int) type, value)
    {
    }

    public void ValidateProperties(ErrorCollection res, string propertyName, bool isRequired, Project proj, ParameterCollection parameters, MetaDataset metaDataset, bool acceptPathFromMetaDataset)
    {
      this.ValidateProperties(res, propertyName, isRequired, parameters, metaDataset);

      // Runs only for a parameter path with a project and a non-empty name; the lookup fails the
      // check unless it yields a FolderParameter, and a null result counts as a failure.
      if (Type == TypifiedPathType.Parameter && proj != null && string.IsNullOrEmpty(Value) == false)
      {
        Parameter parameter = parameters.GetParameter(Value);

        if ((parameter is FolderParameter) == false)
          res.AddError(new InvalidParameterTypeError(propertyName, null, Value, parameter, typeof(FolderParameter)));
      }
      else if (Type == TypifiedPathType.MetaDataset && acceptPathFromMetaDataset == false)
        res.AddError(new InvalidTypifiedPathTypeError(propertyName, null, this));
    }
  }
}
