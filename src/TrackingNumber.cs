/*
 * Wraps a single tracking number string in its own class.
 */
namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public class TrackingNumber
    {
        public string Tracking_Number { get; set; }
    }
}
