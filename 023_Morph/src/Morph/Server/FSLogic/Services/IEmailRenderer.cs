/*
 * Defines a contract that turns a model of any type T into an Email.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Mail;
using System.Runtime.CompilerServices;
namespace Morph.Server.FSLogic.Services
{
  [Interface]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public interface IEmailRenderer<T>
  {
    Email Render(T model);
  }
}
