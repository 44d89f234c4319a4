/*
 * Bridges connector objects and F# Choice unions. CreateChoice wraps a DataConnectorBase in the
 * Choice case whose type argument equals its runtime type exactly, found through
 * ResolveExactMatch. CollapseToConnector, ConnectorName and Match unwrap a Choice again by testing
 * which case it holds. Alongside these, IsSupportedByFileManager tests a connector against a fixed
 * set of types, and ComputeAuthHash turns string components into a short hex digest. None of the
 * methods keep state, so they can be called in any order.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Morph.CSContracts.DataConnectors
{
    public static class DataConnectorHelpers
    {
        /// <summary>
        /// Whether the specified connector type is supported by the FileManager.
        /// </summary>
        public static bool IsSupportedByFileManager(this DataConnectorBase dataConnector)
        {
            // Uses 'is', so subclasses of the listed types also count, and a null connector yields
            // false.
            return dataConnector is GoogleDriveDataConnector ||
                dataConnector is AmazonS3CompatibleDataConnector ||
                dataConnector is OneDriveDataConnector ||
                dataConnector is DropboxDataConnector ||
                dataConnector is SharePointDataConnector ||
                dataConnector is AzureBlobStorageDataConnector ||
                dataConnector is SshDataConnector;
        }

        /// <summary>
        /// Computes the authorization token hash for the specified components.
        /// </summary>
        public static string ComputeAuthHash(params string[] components)
        {
            using SHA256 sha256 = SHA256.Create();
            // Null components become empty strings, so a null and an empty component hash alike.
            // An empty array hashes the empty string, and a null array makes Select throw
            // ArgumentNullException.
            string combined = string.Join("|", components.Select(c => c ?? string.Empty));
            // BitConverter renders the bytes as uppercase pairs joined by hyphens, such as
            // 'A3-0F-...'. Removing the hyphens and lowercasing gives 64 hex characters, and the
            // range keeps the first 12, which are the first 6 of the 32 SHA-256 bytes.
            return BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(combined)))
                .Replace("-", string.Empty)
                .ToLowerInvariant()[..12]; // First 12 characters
        }

        /// <summary>
        /// Returns the entry of choiceTypes equal to connectorType, or null when there is none, and
        /// skips null entries. Only an exact match counts: if T1 is a base class of the connector's
        /// type, T1 is a candidate but is not returned, so CreateChoice then throws. When the same
        /// type appears twice, the first occurrence wins.
        /// </summary>
        private static Type ResolveExactMatch(Type connectorType, Type[] choiceTypes)
        {
            // Keeps the types the connector could be cast to. A type equal to connectorType is
            // always among them.
            Type[] candidates = choiceTypes.Where(t => t != null && t.IsAssignableFrom(connectorType)).ToArray();
            if (!candidates.Any())
            {
                return null;
            }

            // Picks the first candidate identical to the connector's type, or null if the
            // connector's type is only a subtype of the candidates.
            return candidates.FirstOrDefault(t => t == connectorType);
        }

        /// <summary>
        /// Returns the wrapped connector as the common base type, whichever case the choice holds.
        /// </summary>
        public static DataConnectorBase CollapseToConnector<T1, T2>(this FSharpChoice<T1, T2> choice) where T1 : DataConnectorBase where T2 : DataConnectorBase
        {
            // A null choice matches neither case pattern and reaches the discard arm, so it throws
            // InvalidOperationException rather than NullReferenceException.
            return choice switch
            {
                FSharpChoice<T1, T2>.Choice1Of2 first => first.Item,
                FSharpChoice<T1, T2>.Choice2Of2 second => second.Item,
                _ => throw new InvalidOperationException("Unrecognized typing"),
            };
        }

        /// <summary>
        /// Wraps connector in the Choice case whose type parameter is exactly its runtime type.
        /// Example: with T1 = GoogleDriveDataConnector and T2 = DropboxDataConnector, a
        /// DropboxDataConnector instance becomes Choice2Of2. An instance of any other type,
        /// including a subclass of either, throws ArgumentException.
        /// </summary>
        public static FSharpChoice<T1, T2> CreateChoice<T1, T2>(DataConnectorBase connector)
            where T1 : DataConnectorBase
            where T2 : DataConnectorBase
        {
            if (connector is null)
            {
                throw new ArgumentNullException(nameof(connector));
            }

            Type connectorType = connector.GetType();
            Type resolvedChoice = ResolveExactMatch(connectorType, new Type[] { typeof(T1), typeof(T2) });

            // Type parameters are compared in order, so if T1 and T2 are the same type the result
            // is Choice1Of2.
            if (resolvedChoice == typeof(T1))
            {
                // The cast cannot fail here, because the resolved type passed IsAssignableFrom and
                // equals the connector's type.
                return FSharpChoice<T1, T2>.NewChoice1Of2((T1)connector);
            }
            else if (resolvedChoice == typeof(T2))
            {
                return FSharpChoice<T1, T2>.NewChoice2Of2((T2)connector);
            }
            else
            {
                // Reached when ResolveExactMatch returns null. The message names the connector's
                // type and each allowed type through ContractsUtil.GetDisplayName.
                throw new ArgumentException($"Connector type '{ContractsUtil.GetDisplayName(connectorType)}' does not match provided choice '{ContractsUtil.GetDisplayName(typeof(T1))}' or '{ContractsUtil.GetDisplayName(typeof(T2))}");
            }
        }

        /// <summary>
        /// Applies the same exact-type rule as the two-case overload, testing three cases in order
        /// from T1 to T3.
        /// </summary>
        public static FSharpChoice<T1, T2, T3> CreateChoice<T1, T2, T3>(DataConnectorBase connector)
            where T1 : DataConnectorBase
            where T2 : DataConnectorBase
            where T3 : DataConnectorBase
        {
            if (connector is null)
            {
                throw new ArgumentNullException(nameof(connector));
            }

            Type connectorType = connector.GetType();
            Type resolvedChoice = ResolveExactMatch(connectorType, new Type[] { typeof(T1), typeof(T2), typeof(T3) });

            if (resolvedChoice == typeof(T1))
            {
                return FSharpChoice<T1, T2, T3>.NewChoice1Of3((T1)connector);
            }
            else if (resolvedChoice == typeof(T2))
            {
                return FSharpChoice<T1, T2, T3>.NewChoice2Of3((T2)connector);
            }
            else if (resolvedChoice == typeof(T3))
            {
                return FSharpChoice<T1, T2, T3>.NewChoice3Of3((T3)connector);
            }
            else
            {
                throw new ArgumentException($"Connector type '{ContractsUtil.GetDisplayName(connectorType)}' does not match provided choice '{ContractsUtil.GetDisplayName(typeof(T1))}', '{ContractsUtil.GetDisplayName(typeof(T2))}' or '{ContractsUtil.GetDisplayName(typeof(T3))}");
            }
        }

        /// <summary>
        /// Four-case version, tested from T1 to T4; the first type parameter equal to the runtime
        /// type decides the case.
        /// </summary>
        public static FSharpChoice<T1, T2, T3, T4> CreateChoice<T1, T2, T3, T4>(DataConnectorBase connector)
            where T1 : DataConnectorBase
            where T2 : DataConnectorBase
            where T3 : DataConnectorBase
            where T4 : DataConnectorBase
        {
            if (connector is null)
            {
                throw new ArgumentNullException(nameof(connector));
            }

            Type connectorType = connector.GetType();
            Type resolvedChoice = ResolveExactMatch(connectorType, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4) });

            if (resolvedChoice == typeof(T1))
            {
                return FSharpChoice<T1, T2, T3, T4>.NewChoice1Of4((T1)connector);
            }
            else if (resolvedChoice == typeof(T2))
            {
                return FSharpChoice<T1, T2, T3, T4>.NewChoice2Of4((T2)connector);
            }
            else if (resolvedChoice == typeof(T3))
            {
                return FSharpChoice<T1, T2, T3, T4>.NewChoice3Of4((T3)connector);
            }
            else if (resolvedChoice == typeof(T4))
            {
                return FSharpChoice<T1, T2, T3, T4>.NewChoice4Of4((T4)connector);
            }
            else
            {
                throw new ArgumentException($"Connector type '{ContractsUtil.GetDisplayName(connectorType)}' does not match provided choice '{ContractsUtil.GetDisplayName(typeof(T1))}', '{ContractsUtil.GetDisplayName(typeof(T2))}', '{ContractsUtil.GetDisplayName(typeof(T3))}' or '{ContractsUtil.GetDisplayName(typeof(T4))}");
            }
        }

        /// <summary>
        /// Five-case version, tested from T1 to T5; a connector matching none of the five types
        /// exactly throws ArgumentException.
        /// </summary>
        public static FSharpChoice<T1, T2, T3, T4, T5> CreateChoice<T1, T2, T3, T4, T5>(DataConnectorBase connector)
            where T1 : DataConnectorBase
            where T2 : DataConnectorBase
            where T3 : DataConnectorBase
            where T4 : DataConnectorBase
            where T5 : DataConnectorBase
        {
            if (connector is null)
            {
                throw new ArgumentNullException(nameof(connector));
            }

            Type connectorType = connector.GetType();
            Type resolvedChoice = ResolveExactMatch(connectorType, new Type[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5) });

            if (resolvedChoice == typeof(T1))
            {
                return FSharpChoice<T1, T2, T3, T4, T5>.NewChoice1Of5((T1)connector);
            }
            else if (resolvedChoice == typeof(T2))
            {
                return FSharpChoice<T1, T2, T3, T4, T5>.NewChoice2Of5((T2)connector);
            }
            else if (resolvedChoice == typeof(T3))
            {
                return FSharpChoice<T1, T2, T3, T4, T5>.NewChoice3Of5((T3)connector);
            }
            else if (resolvedChoice == typeof(T4))
            {
                return FSharpChoice<T1, T2, T3, T4, T5>.NewChoice4Of5((T4)connector);
            }
            else if (resolvedChoice == typeof(T5))
            {
                return FSharpChoice<T1, T2, T3, T4, T5>.NewChoice5Of5((T5)connector);
            }
            else
            {
                throw new ArgumentException($"Connector type '{ContractsUtil.GetDisplayName(connectorType)}' does not match provided choice '{ContractsUtil.GetDisplayName(typeof(T1))}', '{ContractsUtil.GetDisplayName(typeof(T2))}', '{ContractsUtil.GetDisplayName(typeof(T3))}', '{ContractsUtil.GetDisplayName(typeof(T4))}' or '{ContractsUtil.GetDisplayName(typeof(T5))}");
            }
        }

        /// <summary>
        /// Reads Name from whichever connector the choice holds. A null choice throws
        /// InvalidOperationException through the discard arm.
        /// </summary>
        public static string ConnectorName<T1, T2>(this FSharpChoice<T1, T2> choice) where T1 : DataConnectorBase where T2 : DataConnectorBase
        {
            return choice switch
            {
                FSharpChoice<T1, T2>.Choice1Of2 first => first.Item.Name,
                FSharpChoice<T1, T2>.Choice2Of2 second => second.Item.Name,
                _ => throw new InvalidOperationException("Unrecognized typing"),
            };
        }

        /// <summary>
        /// Three-case counterpart of the two-case ConnectorName, with the same null handling.
        /// </summary>
        public static string ConnectorName<T1, T2, T3>(this FSharpChoice<T1, T2, T3> choice) where T1 : DataConnectorBase where T2 : DataConnectorBase where T3 : DataConnectorBase
        {
            return choice switch
            {
                FSharpChoice<T1, T2, T3>.Choice1Of3 first => first.Item.Name,
                FSharpChoice<T1, T2, T3>.Choice2Of3 second => second.Item.Name,
                FSharpChoice<T1, T2, T3>.Choice3Of3 third => third.Item.Name,
                _ => throw new InvalidOperationException("Unrecognized typing"),
            };
        }

        /// <summary>
        /// Calls exactly one of the two functions, passing the connector in the held case, and
        /// returns its result. The other function is not invoked.
        /// </summary>
        public static T Match<T, T1, T2>(
            this FSharpChoice<T1, T2> choice,
            Func<T1, T> onChoice1,
            Func<T2, T> onChoice2)
            where T1 : DataConnectorBase
            where T2 : DataConnectorBase
        {
            // A null choice throws InvalidOperationException before either function runs.
            return choice switch
            {
                FSharpChoice<T1, T2>.Choice1Of2 first => onChoice1(first.Item),
                FSharpChoice<T1, T2>.Choice2Of2 second => onChoice2(second.Item),
                _ => throw new InvalidOperationException("Unrecognized typing"),
            };
        }
    }
}
