/*
 * Carries one header row as plain auto-properties with no logic or checks; unset strings stay
 * null, unset numbers stay 0, and each value is exactly what the mapping stores.
 */
namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    /// <summary>
    /// The header row of one sales document as returned by a procedure (HEADER table). Names
    /// follow the result columns because rows are mapped by name. Properties starting with Site_
    /// are grouped under Site_Address when written.
    /// </summary>
    public class TxnHeader
    {
        /// <summary>
        /// SOPTYPE is the only int and SUBTOTAL to DOCAMNT the only decimals; every other column is
        /// held as a string.
        /// </summary>
        public int SOPTYPE { get; set; }
        public string SOPNUMBE { get; set; }
        public string DOCID { get; set; }
        /// <summary>
        /// DOCDATE and REQSHIPDATE are kept as text, so this class neither parses nor formats
        /// dates; their form is whatever the source row gives.
        /// </summary>
        public string DOCDATE { get; set; }
        public string ORIGNUMB { get; set; }
        public string CUSTNMBR { get; set; }
        public string CUSTNAME { get; set; }
        public string CSTPONBR { get; set; }
        public string LOCNCODE { get; set; }
        public string SHIPMTHD { get; set; }
        public string PYMTRMID { get; set; }
        public string CURNCYID { get; set; }
        public string REQSHIPDATE { get; set; }
        public string PRSTADCD { get; set; }
        public string SHIPTONAME { get; set; }
        public string CNTCPRSN { get; set; }
        public string ADDRESS1 { get; set; }
        public string ADDRESS2 { get; set; }
        public string ADDRESS3 { get; set; }
        public string CITY { get; set; }
        public string STATE { get; set; }
        public string ZIPCODE { get; set; }
        public string CCODE { get; set; }
        public string COUNTRY { get; set; }
        /// <summary>
        /// The amounts keep the precision they are given; nothing here rounds them or derives one
        /// from another.
        /// </summary>
        public decimal SUBTOTAL { get; set; }
        public decimal FRTAMNT { get; set; }
        public decimal MISCAMNT { get; set; }
        public decimal TRDISAMT { get; set; }
        public decimal HTAXAMNT { get; set; }
        public decimal DOCAMNT { get; set; }
        public string USERDEFINED2 { get; set; }
        public string USRDEF04 { get; set; }
        public string DMSTORENUMBER { get; set; }
        public string DMDCCODE { get; set; }
        public string DMMARKFORCODE { get; set; }
        public string DMDEPARTMENTNUMBER { get; set; }
        public string DMCUSTOMFIELD1 { get; set; }
        public string DMCUSTOMFIELD2 { get; set; }
        /// <summary>
        /// The Site_ properties repeat ADDRESS1 to ZIPCODE and COUNTRY under the prefix and add
        /// LOCNDSCR, PHONE and FAXNUMBR; CCODE, PRSTADCD, SHIPTONAME and CNTCPRSN have no Site_
        /// counterpart.
        /// </summary>
        public string Site_LOCNDSCR { get; set; }
        public string Site_ADDRESS1 { get; set; }
        public string Site_ADDRESS2 { get; set; }
        public string Site_ADDRESS3 { get; set; }
        public string Site_CITY { get; set; }
        public string Site_STATE { get; set; }
        public string Site_ZIPCODE { get; set; }
        public string Site_COUNTRY { get; set; }
        public string Site_PHONE { get; set; }
        public string Site_FAXNUMBR { get; set; }
    }
}
