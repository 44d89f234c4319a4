/*
 * Declares four error types that add no state or behaviour and only pass their arguments to base
 * constructors: two license errors, one model verification error carrying a message, and a syntax
 * error built with no arguments.
 */
namespace Morph.CSContracts.Errors;

public class LicenseRestrictionError
  : LicenseError
{
  #region CONSTRUCTORS

  public LicenseRestrictionError(string message, string keyFilePath)
    : base(message, keyFilePath) { }

  /// <summary>
  /// This overload also hands the action that raised the restriction to the base type.
  /// </summary>
  public LicenseRestrictionError(string message, string keyFilePath, Morph.CSContracts.Actions.ActionBase sourceAction)
    : base(message, keyFilePath, sourceAction) { }

  #endregion
}

public class LicenseValidationError
  : LicenseKeyError
{
  #region CONSTRUCTORS

  public LicenseValidationError(string message, string details, string keyFilePath)
    : base(message, details, keyFilePath) { }

  #endregion
}

public class ModelVerificationError
  : Error
{
  #region CONSTRUCTORS

  public ModelVerificationError(string msg) : base(msg) { }

  #endregion
}

public class SyntaxError
  : Error
{
  public SyntaxError() { }
}
