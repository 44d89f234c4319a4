namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

/// <summary>
/// Requirement sets for the file picker: one scope of the picker in a space (checked against that space by
/// FilePickerInSpaceAuthorizationHandler) or with no space (FilePickerNoSpaceAuthorizationHandler).
/// </summary>
public static class FilePickerOperations
{
  public static IAuthorizationRequirement[] UseFilePickerInSpace(string scope) => [new FilePickerInSpaceAuthorizationRequirement(scope)];

  public static IAuthorizationRequirement[] UseFilePickerNoSpace(string scope) => [new FilePickerNoSpaceAuthorizationRequirement(scope)];
}
