/// <summary>
/// Three key states with fixed values: no key, lease, and use key.
/// </summary>
internal enum KeyLeaseState {
	NoKey = 0,
	Lease = 1,
	UseKey = 2
}
