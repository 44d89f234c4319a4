namespace Morph.AgentContracts.RPCModels {

	/// <summary>
	/// There are two types of tunnels open between agent and dispatcher:
	/// <para> Full + Preview and w/o Preview.</para>
	/// <para>
	/// Full transfer expects the result bytes
	/// to follow status with <see cref="ResultSegmentKind.Full">Full</see>
	/// at the end FIN must come (connection is closed after). </para>
	/// <para>Preview based approach expects two result segment kinds
	/// to stream in from agent to dispatcher:
	/// <see cref="ResultSegmentKind.Full">Full</see> and Preview.</para>
	/// <para>
	/// This enables dispatcher to optimize how data arrives and how diffing etc. is done.
	/// The client can fetch full result now later with preview via fast-line.
	/// </para>
	/// </summary>
	public enum ResultSegmentKind {
		/// <summary>
		/// Values follow declaration order: Full is 0 and Preview is 1. Inserting or reordering
		/// members changes what the other side reads.
		/// </summary>
		Full,
		Preview
	}
}
