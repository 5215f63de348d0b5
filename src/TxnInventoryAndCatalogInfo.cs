/*
 * Holds transaction, warehouse-instruction, inventory and catalog values as plain properties with
 * no logic. The same quantity names use different types in different classes: InventoryItem and
 * CatalogSiteDetail store quantities as strings, while InventorySiteDetail stores them as
 * decimals. Any move between them must parse the text and handle empty or non-numeric values.
 */
using System.Data.SqlClient;
using Obdalia.Int.Pub.Log;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    /// <summary>
    /// DOCAMNT is decimal and SOPTYPE is int, so both read 0 when unset. DOCDATE is text with no
    /// enforced format.
    /// </summary>
    public class TxnInfo
    {
        public string SOPNUMBE { set; get; }
        public string TRANSACTIONKEY { set; get; }
        public int SOPTYPE { set; get; }
        public string DOCDATE { set; get; }
        public decimal DOCAMNT { set; get; }
        public string CUSTNMBR { set; get; }
        public string DOCTYPE { set; get; }

    }
    /// <summary>
    /// LNITMSEQ is kept as a string, so comparing it with a numeric sequence needs a conversion.
    /// The seven INSTRS slots have fixed names, so a longer instruction list cannot grow past
    /// seven.
    /// </summary>
    public class WMISOLIN
    {
        public string LNITMSEQ { set; get; }
        public string INSTRS1 { set; get; }
        public string INSTRS2 { set; get; }
        public string INSTRS3 { set; get; }
        public string INSTRS4 { set; get; }
        public string INSTRS5 { set; get; }
        public string INSTRS6 { set; get; }
        public string INSTRS7 { set; get; }
    }
    /// <summary>
    /// Holds the same seven instruction slots as WMISOLIN plus header-level settings. Flags and
    /// dates such as RBI_Backorders_Allowed and RBI_Cancel_Date are strings, so callers decide
    /// which text counts as true or as a valid date.
    /// </summary>
    public class WMISOHDR
    {
        public string INSTRS1 { set; get; }
        public string INSTRS2 { set; get; }
        public string INSTRS3 { set; get; }
        public string INSTRS4 { set; get; }
        public string INSTRS5 { set; get; }
        public string INSTRS6 { set; get; }
        public string INSTRS7 { set; get; }
        public string RBI_Backorders_Allowed { set; get; }
        public string RBI_Ship_Complete_Only { set; get; }
        public string RBI_Priority { set; get; }
        public string RBI_Cancel_Date { set; get; }
        public string RBI_DoNot_Ship_Before_Da { set; get; }
        public string RBI_Ship_Payment_Type { set; get; }
        public string RBI_Ship_Pay_Account_Num { set; get; }
        /// <summary>
        /// The five ship-to lines are separate properties, not a collection, so any code that reads
        /// them must name each one.
        /// </summary>
        public string ShipTo_1 { set; get; }
        public string ShipTo_2 { set; get; }
        public string ShipTo_3 { set; get; }
        public string ShipTo_4 { set; get; }
        public string ShipTo_5 { set; get; }
        public string RBI_VENDOR_NUMBER { set; get; }
        public string RBI_MERCHANDISE_TYPE { set; get; }
        public string RBI_DEPARTMENT_NUMBER { set; get; }
        public string RBI_STORE_NUMBER { set; get; }
        public string RBI_WAREHOUSE_CODE { set; get; }
        public string RBI_Label_Text { set; get; }
    }
    /// <summary>
    /// All values are strings, including quantities. QtyAvailable is a plain settable property, not
    /// derived from QTYONHND or ATYALLOC, so it holds whatever the caller assigned.
    /// </summary>
    public class InventoryItem
    {
        public string ITEMNMBR { get; set; }
        public string RCRDTYPE { get; set; }
        public string LOCNCODE { get; set; }
        public string QTYONHND { get; set; }
        public string ATYALLOC { get; set; }
        public string QTYONORD { get; set; }
        public string QTY_Drop_Shipped { get; set; }
        public string QTYBKORD { get; set; }
        public string QTYRQSTN { get; set; }
        public string PRIMVNDR { get; set; }
        public string ITEMDESC { get; set; }
        public string ITMGEDSC { get; set; }
        public string ITMTSHID { get; set; }
        public string UOMSCHDL { get; set; }
        public string ITEMTYPE { get; set; }
        public string ITEMSHWT { get; set; }
        public string ITMCLSCD { get; set; }
        public string INACTIVE { get; set; }
        public string ITMSHNAM { get; set; }
        public string ITEMCODE { get; set; }
        public string USCATVLS_1 { get; set; }
        public string USCATVLS_2 { get; set; }
        public string USCATVLS_3 { get; set; }
        public string QtyAvailable { get; set; }

    }
    /// <summary>
    /// The quantities are decimals that read 0 when unset. Here QtyAvailable is also only stored,
    /// not computed; for example, with QTYONHND 10 and ATYALLOC 4, QtyAvailable stays 0 unless
    /// someone sets it.
    /// </summary>
    public class InventorySiteDetail
    {
        public string LOCNCODE { get; set; }
        public decimal QTYONHND { get; set; }
        public decimal ATYALLOC { get; set; }
        public decimal QTYONORD { get; set; }
        public decimal QTY_Drop_Shipped { get; set; }
        public decimal QTYBKORD { get; set; }
        public decimal QTYRQSTN { get; set; }
        public decimal QtyAvailable { get; set; }
    }
    /// <summary>
    /// The costs and units of measure are strings, so cost arithmetic needs parsing first.
    /// </summary>
    public class CatalogItem
    {
        public string ITEMNMBR { get; set; }
        public string ITEMDESC { get; set; }
        public string ITMSHNAM { get; set; }
        public string ITMGEDSC { get; set; }
        public string ITMCLSCD { get; set; }
        public string ITEMSHWT { get; set; }
        public string UOMSCHDL { get; set; }
        public string BASEUOFM { get; set; }
        public string STNDCOST { get; set; }
        public string CURRCOST { get; set; }
        public string ALTITEM1 { get; set; }
        public string ALTITEM2 { get; set; }
        public string SerialTrackedSpecify { get; set; }
        public string LotTrackedSpecify { get; set; }
        public string PRCHSUOM { get; set; }
        public string SELNGUOM { get; set; }
    }
    /// <summary>
    /// QTYONHND is a string here, unlike the decimal of the same name on InventorySiteDetail.
    /// </summary>
    public class CatalogSiteDetail
    {
        public string LOCNCODE { get; set; }
        public string LOCNDSCR { get; set; }
        public string QTYONHND { get; set; }
    }
    /// <summary>
    /// The price is text paired with its currency id, and nothing here checks that the two belong
    /// together.
    /// </summary>
    public class CatalogListPrice
    {
        public string CURNCYID { get; set; }
        public string LISTPRCE { get; set; }
    }
}
