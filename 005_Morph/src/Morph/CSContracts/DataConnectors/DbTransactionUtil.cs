/*
 * Runs database work inside a transaction and handles rollback so that a failed rollback does not
 * hide the error that caused it. ExecuteInTransaction owns the connection and transaction for a
 * single callback. RestartTransaction and the two rollback helpers work on a connection or
 * transaction the caller already holds.
 */
using System;
using System.Data.Common;

namespace Morph.CSContracts.DataConnectors
{
    public static class DbTransactionUtil
    {
        /// <summary>
        /// Opens a fresh connection and transaction on each call and disposes both afterwards. The
        /// callback decides the outcome: true commits, false rolls back without throwing, and a
        /// thrown exception rolls back and is then rethrown.
        /// </summary>
        public static void ExecuteInTransaction(DbDataConnectorBase connector, Func<DbTransaction, bool> func, string rollbackFailureMessage = null)
        {
            using (var connection = connector.CreateConnection())
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        if (func(transaction))
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            RollbackTransaction(transaction, rollbackFailureMessage);
                        }
                    }
                    catch (Exception e)
                    {
                        RollbackTransaction(transaction, rollbackFailureMessage, e);
                        // A bare throw keeps the original stack trace. This line is reached only
                        // if the rollback succeeded, because RollbackTransaction throws when it
                        // fails.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The caller's variable is replaced through ref. The old transaction is disposed without
        /// an explicit commit or rollback, and null is accepted for the first start.
        /// </summary>
        public static void RestartTransaction(DbConnection connection, ref DbTransaction transaction)
        {
            if (transaction != null)
            {
                transaction.Dispose();
            }
            transaction = connection.BeginTransaction();
        }

        public static void RollbackTransaction(DbTransaction transaction, string rollbackFailureMessage = null, Exception initialException = null)
        {
            try
            {
                transaction.Rollback();
            }
            catch (Exception ex)
            {
                // Cancellation stays an OperationCanceledException with the same message and
                // token, so handlers for cancellation still catch it, with both errors kept in the
                // inner aggregate.
                if (initialException is OperationCanceledException operationCanceledException)
                {
                    var exs = new AggregateException(new[] { initialException, ex });
                    throw new OperationCanceledException(operationCanceledException.Message, exs, operationCanceledException.CancellationToken);
                }

                if (rollbackFailureMessage == null) rollbackFailureMessage = "Transaction rollback failed";
                if (initialException != null) throw new AggregateException(new Exception(rollbackFailureMessage), ex, initialException);
                throw new AggregateException(new Exception(rollbackFailureMessage), ex);
            }
        }

        /// <summary>
        /// Unlike RollbackTransaction, any rollback failure is swallowed and reported as false.
        /// Only a null transaction throws.
        /// </summary>
        public static bool TryRollbackTransaction(DbTransaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException("transaction");
            try
            {
                transaction.Rollback();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
