/*
 * Cell value kinds for datasets, plus a capabilities-or-systems mode.
 */
namespace Morph
{
	enum DatasetCellType
	{
		Text, Number, Boolean, Error, Empty
	}

    enum CapabilitiesSystemsMode {
        Capabilities, Systems
    }
}
