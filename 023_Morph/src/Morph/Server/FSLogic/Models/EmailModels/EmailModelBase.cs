namespace Morph.Server.FSLogic.Models.EmailModels;

using System;

/// <summary>
/// Base of the input models of the e-mail templates; the template renderer takes any of them as
/// its view model.
/// </summary>
[Serializable]
public abstract class EmailModelBase
{
}
