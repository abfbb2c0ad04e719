/*
 * Builds System.Transactions option values for three isolation levels: read committed,
 * serializable and read uncommitted. Each static factory creates a new TransactionOptions struct
 * and sets only IsolationLevel, leaving Timeout at its default. Because the type is a struct,
 * every caller receives its own independent copy, and no state is shared between calls.
 */
using System;
using System.Transactions;

namespace ValtaTo.BusinessLayer.Utils
{
    public class CustomTransactionOptions
    {

        public static TransactionOptions CreateReadCommitedTransactionOptions()
        {
            var t1 = new TransactionOptions();
            t1.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            return t1;
        }

        public static TransactionOptions CreateSerializableTransactionOptions()
        {
            var t1 = new TransactionOptions();
            t1.IsolationLevel = System.Transactions.IsolationLevel.Serializable;
            return t1;
        }

        public static TransactionOptions CreateReadUncommittedTransactionOptions()
        {
            var t1 = new TransactionOptions();
            t1.IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted;
            return t1;
        }

    }
}
