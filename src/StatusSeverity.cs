/*
 * Status severity; WriteResponse writes its number and name and ranks Error above Warning above
 * others.
 */
#region Using Directives

using Obdalia.Int.Platform.BSPPlugin;

using System.Diagnostics.CodeAnalysis;

#endregion

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    #region Extended Enumerations

    internal enum StatusSeverity
    {
        Successful = 1,
        Info = 2,
        Error = 3,
        Warning = 4,
    }
    #endregion
}
