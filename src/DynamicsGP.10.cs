#region Using Directives

using Microsoft.Dynamics.GP.eConnect;
using Microsoft.Dynamics.GP.eConnect.Serialization;

using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Int.Pub.Log;


#endregion

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public partial class DynamicsGP : BSPBasePlugin
    {
    }
}
