namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    /// <summary>
    /// Serial number to apply to a line, matched through LNITMSEQ and the item number.
    /// </summary>
    public class SerialInfo
    {
        public string LNITMSEQ { get; set; }
        public string ItemNumber { get; set; }    //      required    :   item number
        public string SerialNumber { get; set; }  //      required    :   serial number
        public string LocnCode { get; set; }      //      optional    :   location code of the site id
        public string DocID { get; set; }
    }
}
