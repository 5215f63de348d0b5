/*
 * Holds one transaction line as a flat set of public properties covering item identity, prices and
 * costs, many quantity figures, a ship-to address and comments. It has no logic. When it is filled
 * through ModelHandler<T>, each property takes the result column with the same name, so adding or
 * renaming a property here requires the procedure's output to change with it. Decimal and int
 * properties cannot hold a database null and are left at zero instead.
 */
namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public class TxnLine
    {
        /// <summary>
        /// LNITMSEQ and CMPNTSEQ are ints, as in ASN and LOT, so lines can be matched to those
        /// records without parsing, unlike the text form in ItemInfo.
        /// </summary>
        public int LNITMSEQ { get; set; }
        public int CMPNTSEQ { get; set; }
        public string ITEMNMBR { get; set; }
        public string ITEMDESC { get; set; }
        public string UOFM { get; set; }
        public decimal UNITCOST { get; set; }
        public decimal ORUNTCST { get; set; }
        public decimal UNITPRCE { get; set; }
        public decimal ORUNTPRC { get; set; }
        public decimal XTNDPRCE { get; set; }
        public decimal OXTNDPRC { get; set; }
        public decimal REMPRICE { get; set; }
        public decimal OREPRICE { get; set; }
        public decimal BEXTDCOST { get; set; }
        public decimal BOREXTCST { get; set; }
        public decimal MRKDNAMT { get; set; }
        public decimal ORMRKDAM { get; set; }
        /// <summary>
        /// MRKDNPCT and MRKDNTYP take int columns; unlike the decimal amounts around them, they
        /// cannot receive a decimal result column.
        /// </summary>
        public int MRKDNPCT { get; set; }
        public int MRKDNTYP { get; set; }
        public decimal BTRDISAMT { get; set; }
        public decimal BORTDISAM { get; set; }
        public decimal QUANTITY { get; set; }
        public decimal QTYORDER { get; set; }
        public decimal BQTYTOINV { get; set; }
        public decimal BQTYCANCE { get; set; }
        /// <summary>
        /// BREQSHIPDATE and BACTLSHIP are strings, so any date parsing or formatting is left to the
        /// code that reads them.
        /// </summary>
        public string BREQSHIPDATE { get; set; }
        public string BACTLSHIP { get; set; }
        public string BSHIPMTHD { get; set; }
        public string BCOMMNTID { get; set; }
        public string ITEMCODE { get; set; }
        public string BPRSTADCD { get; set; }
        public string BCNTCPRSN { get; set; }
        public string BSHIPTONAME { get; set; }
        public string BADDRESS1 { get; set; }
        public string BADDRESS2 { get; set; }
        public string BADDRESS3 { get; set; }
        public string BCITY { get; set; }
        public string BSTATE { get; set; }
        public string BZIPCODE { get; set; }
        public string BCCODE { get; set; }
        public string BCOUNTRY { get; set; }
        public decimal lTAXAMNT { get; set; }
        public decimal QTYONPO { get; set; }
        public int ITEMSHWT { get; set; }
        public decimal QTYAVAILABLE { get; set; }
        public decimal QTYINSVC { get; set; }
        public decimal QTYINUSE { get; set; }
        public decimal QTYDMGED { get; set; }
        public decimal QTYRTRND { get; set; }
        public decimal QTYONHND { get; set; }
        public decimal QTYCANOT { get; set; }
        public decimal QTYPRBAC { get; set; }
        public decimal QTYPRBOO { get; set; }
        public decimal QTYPRINV { get; set; }
        public decimal QTYPRORD { get; set; }
        public decimal QTYPRVRECVD { get; set; }
        public decimal QTYRECVD { get; set; }
        public decimal QTYREMAI { get; set; }
        public decimal QTYREMBO { get; set; }
        public decimal QTYTBAOR { get; set; }
        public decimal QTYTORDR { get; set; }
        public decimal QTYFULFI { get; set; }
        public decimal QTYSLCTD { get; set; }
        public decimal QTYBSUOM { get; set; }
        public string COMMENT1 { get; set; }
        public string COMMENT2 { get; set; }
        public string COMMENT3 { get; set; }
        public string COMMENT4 { get; set; }
        public string ITMSHNAM { get; set; }
        public string ITMGEDSC { get; set; }
        public string CUSTITEMNMBR { get; set; }
        public int ITEMTYPE { get; set; }
        public decimal ATYALLOC { get; set; }
    }
}
