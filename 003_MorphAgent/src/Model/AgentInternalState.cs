namespace Morph.Agent.Model
{
    /// <summary>
    /// Agent state machine descriptor.
    /// </summary>
    public abstract class AgentInternalState
    {
        /// <summary>
        /// Starting.
        /// </summary>
        public class Starting : AgentInternalState
        {
            /// <inheritdoc />
            public override string AsReadableText()
            {
                return "Starting";
            }
        }

        /// <summary>
        /// Ready to initialize.
        /// </summary>
        public class ReadyToInitialize : AgentInternalState
        {
            /// <inheritdoc />
            public override string AsReadableText()
            {
                return "ReadyToInitialize";
            }
        }

        /// <summary>
        /// Running.
        /// </summary>
        public class Running : AgentInternalState
        {
            /// <inheritdoc />
            public override string AsReadableText()
            {
                return "Running";
            }
        }

        /// <summary>
        /// Waiting to completion.
        /// </summary>
        public class WaitingToComplection : AgentInternalState
        {
            /// <inheritdoc />
            public override string AsReadableText()
            {
                return "WaitingToComplection";
            }
        }

        /// <summary>
        /// Shut down.
        /// </summary>
        public class ShuttingDown : AgentInternalState
        {
            /// <summary>
            /// Shut down reason.
            /// </summary>
            public string Reason { get; }

            /// <summary>
            /// ctor
            /// </summary>
            public ShuttingDown(string reason)
            {
                Reason = reason ?? "not set";
            }

            /// <inheritdoc />
            public override string AsReadableText()
            {
                return $"ShuttingDown due to {Reason}";
            }
        }


        /// <inheritdoc />
        public abstract string AsReadableText();
    }
}
