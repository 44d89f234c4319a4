namespace Morph.CSContracts.Errors
{
	public abstract partial class RuntimeEvent
	{
		/// <summary>
		/// True for an error, false for a warning; a run's event lists hold both kinds.
		/// </summary>
		public virtual bool IsError => this is Error;
	}
}
