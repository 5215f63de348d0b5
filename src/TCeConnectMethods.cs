/*
 * Extends the eConnect methods class, disabling distributed transaction logging whenever an
 * instance is created.
 */
using Microsoft.Dynamics.GP.eConnect;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    class TCeConnectMethods : eConnectMethods
    {
        public TCeConnectMethods()
        {
            DtcEventRegistrar.DisableDistributedTransactionLogging();
        }

    }
}
