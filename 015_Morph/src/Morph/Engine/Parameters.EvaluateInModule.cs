namespace Morph.Engine
{
  public static partial class Parameters
  {
    /// <summary>
    /// Evaluates the parameters of a module in place: each parameter gets its Result, so that the tables and actions
    /// that reference them (their typing data, the documentation, the editors) see the current values; a parameter that
    /// fails to evaluate is left without a result. The module itself is returned.
    /// </summary>
    public static CSContracts.Module EvaluateInModule(CSContracts.Module module)
    {
      EvaluateWithInfos(new Model(module));
      return module;
    }
  }
}
