/*
 * Pairs a warning message with the index of the transaction it refers to.
 */
namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    struct WarningMessage
    {
        public int TransactionIndex;
        public string Message;

        public WarningMessage(int iIndex, string sMsg)
        {
            TransactionIndex = iIndex;
            Message = sMsg;
        }
    }
}
