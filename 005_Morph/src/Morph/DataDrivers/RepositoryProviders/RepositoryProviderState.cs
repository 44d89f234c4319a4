using System;
using Morph.CSContracts.DataConnectors;

namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>
    /// Base class for Repository Provider's state.
    /// </summary>
    public abstract class RepositoryProviderState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryProviderState"/> class.
        /// </summary>
        public RepositoryProviderState()
        {
        }

        /// <summary>
        /// Represents a error state.
        /// </summary>
        public sealed class Error : RepositoryProviderState
        {
            //---------------------------------------------------------------------------
            #region Constructors (1) 

            /// <summary>
            /// Initializes a new instance of the <see cref="Error"/> class.
            /// </summary>
            /// <param name="exception">A <see cref="Exception"/> instance.</param>
            /// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
            public Error(Exception exception)
            {
                // The throw expression rejects null before assignment. Any Error instance
                // therefore always holds an exception, and consumers can read Exception without a
                // null check. The three nested sealed subclasses are the only state kinds defined
                // here. Because the base constructor is public, other code can still derive
                // further states, so matching on these three should allow for an unknown case.
                Exception = exception ?? throw new ArgumentNullException(nameof(exception));
            }

            #endregion Constructors

            //---------------------------------------------------------------------------
            #region Properties (1) 

            /// <summary>
            /// Gets the exception that manage to cause the error.
            /// </summary>
            /// <value>A <see cref="Exception"/> instance.</value>
            public Exception Exception { get; }

            #endregion Properties
        }

        /// <summary>
        /// Represents a state where data is being retrieved.
        /// </summary>
        public sealed class RetrievingData : RepositoryProviderState
        {
            //---------------------------------------------------------------------------
            #region Constructors (1) 

            /// <summary>
            /// Initializes a new instance of the <see cref="RetrievingData"/> class.
            /// </summary>
            public RetrievingData()
            {
            }

            #endregion Constructors
        }

        /// <summary>
        /// Represents a state where repository provider succeeds with its task.
        /// </summary>
        public sealed class Success : RepositoryProviderState
        {
            //---------------------------------------------------------------------------
            #region Constructors (1) 

            /// <summary>
            /// Initializes a new instance of the <see cref="Success"/> class.
            /// </summary>
            /// <param name="collection">A <see cref="DataConnectorCollection"/> instance.</param>
            /// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>

            public Success(
                DataConnectorCollection collection)
            {
                // Collection is never null once construction succeeds, because a null argument
                // throws before assignment. An empty collection is still accepted, which lets a
                // repository with no connectors report success rather than error. The property has
                // no setter, so a Success keeps the same collection reference for its lifetime.
                // Any change to the contents is made through that shared DataConnectorCollection,
                // not by replacing it.
                Collection = collection ?? throw new ArgumentNullException(nameof(collection));
            }


            #endregion Constructors

            //---------------------------------------------------------------------------
            #region Properties (1) 

            /// <summary>
            /// Gets the collection of <see cref="DataConnectorBase"/>.
            /// </summary>
            /// <value>A <see cref="DataConnectorCollection"/> instance.</value>
            public DataConnectorCollection Collection { get; }
            #endregion Properties
        }
    }
}
