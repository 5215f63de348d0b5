// Stand-in for eConnect's serialization classes (Microsoft.Dynamics.GP.eConnect.Serialization), not
// the real library: only the types and properties the plug-in sets, typed as it assigns them.
using System.Xml.Serialization;

namespace Microsoft.Dynamics.GP.eConnect.Serialization
{
    [XmlRoot("eConnect")]
    public class eConnectType
    {
        /// <summary>
        /// This root holds only POPEnterMatchInvType, unlike the eConnect class, which has an array
        /// for each document type. XmlSerializer therefore can never write a taPMTransactionInsert
        /// through this root.
        /// </summary>
        [XmlElement("POPEnterMatchInvType")]
        public POPEnterMatchInvType[] POPEnterMatchInvType { get; set; }
    }

    /// <summary>
    /// Unlike the eConnect class, this one has no taPopEnterMatchInvLine_Items property. Objects of
    /// the taPopEnterMatchInvLine_ItemsTaPopEnterMatchInvLine class below therefore cannot be
    /// attached to it or serialized through it.
    /// </summary>
    public class POPEnterMatchInvType
    {
        public taPopEnterMatchInvHdr taPopEnterMatchInvHdr { get; set; }
        [XmlArrayItem("taPopEnterMatchInvToShpMultiLine")]
        public taPopEnterMatchInvToShpMultiLine_ItemsTaPopEnterMatchInvToShpMultiLine[] taPopEnterMatchInvToShpMultiLine_Items { get; set; }
    }

    public class taPMTransactionInsert
    {
        public string BACHNUMB { get; set; }
        public string VCHNUMWK { get; set; }
        public string VENDORID { get; set; }
        public string DOCNUMBR { get; set; }
        public short DOCTYPE { get; set; }
        public decimal DOCAMNT { get; set; }
        public string DOCDATE { get; set; }
        public string PSTGDATE { get; set; }
        public string VADCDTRO { get; set; }
        public string VADDCDPR { get; set; }
        public string PYMTRMID { get; set; }
        public string TAXSCHID { get; set; }
        public string DUEDATE { get; set; }
        public decimal DSCDLRAM { get; set; }
        public string DISCDATE { get; set; }
        public decimal PRCHAMNT { get; set; }
        public decimal CHRGAMNT { get; set; }
        public decimal CASHAMNT { get; set; }
        public string CAMCBKID { get; set; }
        public string CDOCNMBR { get; set; }
        public string CAMTDATE { get; set; }
        public string CAMPMTNM { get; set; }
        public decimal CHEKAMNT { get; set; }
        public string CHAMCBID { get; set; }
        public string CHEKDATE { get; set; }
        public string CAMPYNBR { get; set; }
        public decimal CRCRDAMT { get; set; }
        public string CCAMPYNM { get; set; }
        public string CHEKNMBR { get; set; }
        public string CARDNAME { get; set; }
        public string CCRCTNUM { get; set; }
        public string CRCARDDT { get; set; }
        public string CHEKBKID { get; set; }
        public string TRXDSCRN { get; set; }
        public decimal TRDISAMT { get; set; }
        public decimal TAXAMNT { get; set; }
        public decimal FRTAMNT { get; set; }
        public decimal TEN99AMNT { get; set; }
        public decimal MSCCHAMT { get; set; }
        public string PORDNMBR { get; set; }
        public string SHIPMTHD { get; set; }
        public decimal DISAMTAV { get; set; }
        public decimal DISTKNAM { get; set; }
        public decimal APDSTKAM { get; set; }
        public string MDFUSRID { get; set; }
        public string POSTEDDT { get; set; }
        public string PTDUSRID { get; set; }
        public string PCHSCHID { get; set; }
        public string FRTSCHID { get; set; }
        public string MSCSCHID { get; set; }
        public decimal PRCTDISC { get; set; }
        public string Tax_Date { get; set; }
        public string CURNCYID { get; set; }
        public decimal XCHGRATE { get; set; }
        public string RATETPID { get; set; }
        public string EXPNDATE { get; set; }
        public string EXCHDATE { get; set; }
        public string EXGTBDSC { get; set; }
        public string EXTBLSRC { get; set; }
        public short RATEEXPR { get; set; }
        public short DYSTINCR { get; set; }
        public decimal RATEVARC { get; set; }
        public short TRXDTDEF { get; set; }
        public short RTCLCMTD { get; set; }
        public short PRVDSLMT { get; set; }
        public short DATELMTS { get; set; }
        public string TIME1 { get; set; }
        public string BatchCHEKBKID { get; set; }
        public short CREATEDIST { get; set; }
        public short RequesterTrx { get; set; }
        public string USRDEFND1 { get; set; }
        public string USRDEFND2 { get; set; }
        public string USRDEFND3 { get; set; }
        public string USRDEFND4 { get; set; }
        public string USRDEFND5 { get; set; }
    }

    public class taPopEnterMatchInvHdr
    {
        public string POPRCTNM { get; set; }
        public string VNDDOCNM { get; set; }
        public string receiptdate { get; set; }
        public string BACHNUMB { get; set; }
        public string VENDORID { get; set; }
        public decimal SUBTOTAL { get; set; }
        public string VENDNAME { get; set; }
        public decimal TRDISAMT { get; set; }
        public decimal FRTAMNT { get; set; }
        public decimal MISCAMNT { get; set; }
        public decimal TAXAMNT { get; set; }
        public decimal TEN99AMNT { get; set; }
        public string PYMTRMID { get; set; }
        public decimal DSCPCTAM { get; set; }
        public decimal DSCDLRAM { get; set; }
        public decimal DISAVAMT { get; set; }
        public string USER2ENT { get; set; }
        public string TIME1 { get; set; }
        public int AUTOCOST { get; set; }
        public string TAXSCHID { get; set; }
        public short Purchase_Freight_Taxable { get; set; }
        public short Purchase_Misc_Taxable { get; set; }
        public string FRTSCHID { get; set; }
        public string MSCSCHID { get; set; }
        public decimal FRTTXAMT { get; set; }
        public decimal MSCTXAMT { get; set; }
        public short USINGHEADERLEVELTAXES { get; set; }
        public string CURNCYID { get; set; }
        public decimal XCHGRATE { get; set; }
        public string RATETPID { get; set; }
        public string EXPNDATE { get; set; }
        public string EXCHDATE { get; set; }
        public string EXGTBDSC { get; set; }
        public string EXTBLSRC { get; set; }
        public short RATEEXPR { get; set; }
        public short DYSTINCR { get; set; }
        public decimal RATEVARC { get; set; }
        public short TRXDTDEF { get; set; }
        public short RTCLCMTD { get; set; }
        public short PRVDSLMT { get; set; }
        public short DATELMTS { get; set; }
        public string DUEDATE { get; set; }
        public string DISCDATE { get; set; }
        public string NOTETEXT { get; set; }
        public short RequesterTrx { get; set; }
        public short CREATEDIST { get; set; }
        public decimal BackoutTradeDiscTax { get; set; }
        public string VADCDTRO { get; set; }
        public string USRDEFND1 { get; set; }
        public string USRDEFND2 { get; set; }
        public string USRDEFND3 { get; set; }
        public string USRDEFND4 { get; set; }
        public string USRDEFND5 { get; set; }
    }

    public class taPopEnterMatchInvLine_ItemsTaPopEnterMatchInvLine
    {
        public string POPRCTNM { get; set; }
        public string VENDORID { get; set; }
        public decimal UNITCOST { get; set; }
        public decimal EXTDCOST { get; set; }
        public string POPMtchShpRcpt { get; set; }
        public int ShipRCPTLNNM { get; set; }
        public string PONUMBER { get; set; }
        public decimal QTYINVCD { get; set; }
        public short Revalue_Inventory { get; set; }
        public string ITEMNMBR { get; set; }
        public int RCPTLNNM { get; set; }
        public string VNDITNUM { get; set; }
        public string VNDITDSC { get; set; }
        public string VarianceAccount { get; set; }
        public string UOFM { get; set; }
        public short NONINVEN { get; set; }
        public int AUTOCOST { get; set; }
        public short Purchase_IV_Item_Taxable { get; set; }
        public string Purchase_Item_Tax_Schedu { get; set; }
        public string Purchase_Site_Tax_Schedu { get; set; }
        public decimal TAXAMNT { get; set; }
        public short RequesterTrx { get; set; }
        public int POLNENUM { get; set; }
        public short AutoInvoice { get; set; }
        public string CURNCYID { get; set; }
        public short LandedCost { get; set; }
        public string ProjNum { get; set; }
        public string CostCatID { get; set; }
        public string USRDEFND1 { get; set; }
        public string USRDEFND2 { get; set; }
        public string USRDEFND3 { get; set; }
        public string USRDEFND4 { get; set; }
        public string USRDEFND5 { get; set; }
    }

    public class taPopEnterMatchInvToShpMultiLine_ItemsTaPopEnterMatchInvToShpMultiLine
    {
        public string POPRCTNM { get; set; }
        public string POPMtchShpRcpt { get; set; }
        public decimal QTYINVCD { get; set; }
        public string VENDORID { get; set; }
        public string PONUMBER { get; set; }
        public short Revalue_Inventory { get; set; }
        public string ITEMNMBR { get; set; }
        public int ShipRCPTLNNM { get; set; }
        public string VNDITNUM { get; set; }
        public string VarianceAccount { get; set; }
        public int IVCLINNO { get; set; }
        public short LandedCost { get; set; }
        public short NONINVEN { get; set; }
        public string USRDEFND1 { get; set; }
        public string USRDEFND2 { get; set; }
        public string USRDEFND3 { get; set; }
        public string USRDEFND4 { get; set; }
        public string USRDEFND5 { get; set; }
    }
}
