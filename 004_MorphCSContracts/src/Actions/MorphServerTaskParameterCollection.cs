/*
 * Keeps server task parameters in an XML-persistable list whose entries are written as "Parameter"
 * elements. Column and parameter name collection is forwarded to each parameter, which appends to
 * the caller's list. Validation adds one error if any name is blank, and checks for duplicate
 * names only when the error collection still reports success.
 */
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Actions;

public class MorphServerTaskParameterCollection : XmlPersistableCollection<MorphServerTaskParameter>
{
  public MorphServerTaskParameterCollection() { }
  public MorphServerTaskParameterCollection(IEnumerable<MorphServerTaskParameter> items) {
    AddRange( items );
  }

  public IEnumerable<string> Names { get { return this.Select( x => x.Name ); } }

  protected override string ElementName { get { return "Parameter"; } }

  public void CollectColumnNames(List<string> names) {
    foreach ( var parameter in this ) {
      parameter.CollectColumnNames( names );
    }
  }

  public void CollectParameterNames(List<string> names) {
    foreach ( var parameter in this ) {
      parameter.CollectParameterNames( names );
    }
  }

  public void ValidateProperties(ErrorCollection res) {
    foreach ( var parameter in this ) {
      if ( string.IsNullOrWhiteSpace( parameter.Name ) ) {
        res.Add( ProjectNodeErrorResources.MorphServerTask_Parameter_must_have_name );
        // Stops at the first blank name, so a single error is added however many parameters lack a
        // name.
        break;
      }
    }

    // IsSuccess covers every error already in res, including ones the caller added before this
    // call, so any earlier error also skips the duplicate-name check.
    if ( res.IsSuccess ) {
      ValidationUtil.ValidateDuplicateNames( res, Names, $"Morph Server named parameter", false );
    }
  }

  /// <summary>
  /// Builds the new collection from each parameter's own Clone, so the copies can be edited without
  /// touching the originals.
  /// </summary>
  public MorphServerTaskParameterCollection Clone() => new(this.Select( x => x.Clone() ));

}
