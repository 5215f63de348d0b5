namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    /// <summary>
    /// Lot to apply to a line. All values are text and the line is matched through LNITMSEQ.
    /// </summary>
    public class LotInfo
    {
        public string LNITMSEQ { get; set; }
        public string LotNumber { get; set; }  //      required    :   lot number
        public string Quantity { get; set; }   //      required    :   lot quantity
        public string ItemNumber { get; set; } //      required    :   item number
        public string LocnCode { get; set; }   //      optional    :   location code of the site id
        public string AutoCreateLot { get; set; }
        public string DocID { get; set; }
        public string EXPNDATE { get; set; }
    }
}
