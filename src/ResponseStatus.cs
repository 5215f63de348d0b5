/*
 * Bundles a severity, a message and a TransactionMode into one status value, optionally tagged
 * with the type, key and ID of the transaction it reports on.
 */
namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    struct ResponseStatus
    {
        public StatusSeverity Severity;
        public string Message;
        public TransactionMode TransactionStatusMode;
        public string TransactionType;
        public string TransactionKey;
        public string TransactionID;

        /// <summary>
        /// Sets TransactionType, TransactionKey and TransactionID to empty strings rather than
        /// null, so callers can read them without null checks.
        /// </summary>
        public ResponseStatus(StatusSeverity statusSeverity, string sMessage, TransactionMode transactionMode)
            : this(statusSeverity, sMessage, transactionMode, string.Empty, string.Empty, string.Empty)
        { }

        public ResponseStatus(StatusSeverity statusSeverity, string sMessage, TransactionMode transactionMode, string sTransactionType, string sTransactionKey, string sTransactionID)
        {
            Severity = statusSeverity;
            Message = sMessage;
            TransactionStatusMode = transactionMode;
            TransactionType = sTransactionType;
            TransactionKey = sTransactionKey;
            TransactionID = sTransactionID;
        }
    }
}
