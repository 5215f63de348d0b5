/*
 * Holds LOTNUMBR, a decimal QUANTITY, an int LNITMSEQ and EXPNDATE as text.
 */
namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public class LOT
    {
        public string LOTNUMBR { get; set; }
        public decimal QUANTITY { get; set; }
        public int LNITMSEQ { get; set; }
        public string EXPNDATE { get; set; }
    }
}
