/*
 * Abstract base for run-as account exceptions, carrying only a message.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public abstract class RunAsAccountExceptionBase : Exception
{
    protected RunAsAccountExceptionBase(string message) : base(message) { }
}
