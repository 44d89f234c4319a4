namespace Morph.Engine
{
   public sealed partial class ServerRunEnv
   {
      /// <summary>
      /// What the system information runner (SystemInformationEvaluator, another version's) reads on a server for the
      /// item in the place of the built WindowsIdentity: the identity of the user that started the run
      /// (InitiatorWindowsIdentity), none when the run was not started by a known user.
      /// </summary>
      public global::Microsoft.FSharp.Core.FSharpOption<string> Address => this.InitiatorWindowsIdentity;
   }
}
