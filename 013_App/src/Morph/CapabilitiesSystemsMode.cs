/*
 * Two-value switch between Capabilities (0) and Systems (1) modes.
 */
namespace Morph;

internal enum CapabilitiesSystemsMode {
	Capabilities = 0,
	Systems = 1
}
