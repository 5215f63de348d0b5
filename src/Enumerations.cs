/*
 * Internal enums: an Xml or Native choice, and the mode whose name WriteResponse writes into
 * responses.
 */
#region Using Directives

using Obdalia.Int.Platform.BSPPlugin;


#endregion

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    internal enum XmlAttributeString
    {
        Xml = 0,
        Native = 1,
    }

    internal enum TransactionMode
    {
        List = 1,
        Import = 2,
        Export = 3,
    }
}
