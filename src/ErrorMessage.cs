/*
 * Pairs an error message with the index of the transaction it belongs to.
 */
namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    struct ErrorMessage
    {
        public int TransactionIndex;
        public string Message;

        public ErrorMessage(int iIndex, string sMsg)
        {
            TransactionIndex = iIndex;
            Message = sMsg;
        }
    }
}
