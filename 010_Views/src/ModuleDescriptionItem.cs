/*
 * Module toggle action whose description is a resolved resource prefix followed by the module's
 * name.
 */
using Morph.CSContracts;

internal sealed class ModuleDescriptionItem : ModuleToggleAction
{
	public ModuleDescriptionItem(Module module, int index)
		: base(module, index)
	{
	}

	public override string Description
	{
		get
		{
			return ResourceStrings.ResolveString(548437022) + module.Name;
		}
	}
}
