/*
 * Holds one flat ASN record in which shipment, carrier, ship-to and site address, order and PO,
 * and item line, pack and quantity values sit side by side as public properties. It has no
 * behaviour of its own. When it is filled through ModelHandler<T>, each property needs a result
 * column with the same name, so adding a property without adding that column makes every fill
 * throw.
 */
using System;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public class ASN
    {
        public string REQUESTEDSHIPDATE { get; set; }
        /// <summary>
        /// A decimal or int property like this one is left at 0 when its column holds a database
        /// null, so a missing quantity and a real zero look the same.
        /// </summary>
        public decimal ORDERLADINGQUANTITY { get; set; }
        public string SHIPMTHD { get; set; }
        public int DMASNType { get; set; }
        public string TRANSACTIONTYPE { get; set; }
        public string ACCOUNTINGID { get; set; }
        public string SHIPMENTID { get; set; }
        public string SCAC { get; set; }
        public string CARRIERPRO { get; set; }
        public string BILLOFLADING { get; set; }
        public string CUSTOMFIELD1 { get; set; }
        public string CUSTOMFIELD2 { get; set; }
        public string CUSTITEMNMBR { get; set; }
        public decimal TOTALWEIGHT { get; set; }
        public string SCHEDULEDDELIVERY { get; set; }
        public string ShipToName { get; set; }
        public string SHIPTOADDRESSLINEONE { get; set; }
        public string SHIPTOADDRESSLINETWO { get; set; }
        public string SHIPTOCITY { get; set; }
        public string SHIPTOSTATE { get; set; }
        public string SHIPTOZIP { get; set; }
        public string SHIPTOCOUNTRY { get; set; }
        public string SHIPTOADDRESSCODE { get; set; }
        public string ACTLSHIP { get; set; }
        public string FUFILDAT { get; set; }
        /// <summary>
        /// SHIPDATE is the only DateTime property; the other date-named fields are strings and are
        /// passed on unparsed. A null column leaves SHIPDATE at DateTime's default value.
        /// </summary>
        public DateTime SHIPDATE { get; set; }
        public string PACKAGINGTYPE { get; set; }
        public decimal OFCARTONSSHIPPED { get; set; }
        public string CARRIERTRAILER { get; set; }
        public string TRAILERINITAL { get; set; }
        public string DCCODE { get; set; }
        public string TRANSPORTATIONMETHOD { get; set; }
        public string TIMESHIPPED { get; set; }
        public string PO { get; set; }
        public string PODATE { get; set; }
        public string ORDERNUMBER { get; set; }
        public string MARKFORCODE { get; set; }
        public string DEPARTMENT { get; set; }
        public string SHIPTOTYPE { get; set; }
        public string USER1 { get; set; }
        public string USER2 { get; set; }
        public int LINE { get; set; }
        public int LINE2 { get; set; }
        /// <summary>
        /// LNITMSEQ is an int here, as it is in LOT and TxnLine, but text in ItemInfo, LotInfo and
        /// SerialInfo, so matching records across those classes needs a parse.
        /// </summary>
        public int LNITMSEQ { get; set; }
        public string ITEMNUMBER { get; set; }
        public string ITEMDESCRIPTION { get; set; }
        public decimal QUANTITYSHIPPED { get; set; }
        public string UOM { get; set; }
        public decimal ORDERQUANTITY { get; set; }
        public decimal UNITPRICE { get; set; }
        public decimal PACKNUMBER { get; set; }
        public string UCC128 { get; set; }
        public decimal PACKSIZE { get; set; }
        public decimal PACKWEIGHT { get; set; }
        public string STORENUMBER { get; set; }
        public int dmitemsort { get; set; }
        public decimal STANDARDQTY { get; set; }
        public string DMConsoVerify { get; set; }
        public string DefaultSiteID { get; set; }
        public string TRACKINGNUMBER { get; set; }
        public string PALLETID { get; set; }
        public decimal PACKAGEDQUANTITY { get; set; }
        public decimal ITMPACKEDQTY { get; set; }
        public string COMMENT1 { get; set; }
        public string COMMENT2 { get; set; }
        public string COMMENT3 { get; set; }
        public string COMMENT4 { get; set; }
        public string ITMSHNAM { get; set; }
        public string ITMGEDSC { get; set; }
        public decimal QTYFULFI { get; set; }
        public decimal QTYORDER { get; set; }
        public decimal QTYCANCE { get; set; }
        public decimal QUANTITY { get; set; }
        public string ORDRDATE { get; set; }
        public int ITEMTYPE { get; set; }
        /// <summary>
        /// The Site_ properties form a second address block beside the SHIPTO ones; each one maps
        /// to its own column, so the two blocks are filled independently.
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
        public decimal FRTAMNT { get; set; }
    }
}
