namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    /// <summary>
    /// Contains information on the Items to be shipped to the SOP process.
    /// <para>Note that only one carton is to be included per item</para>
    /// </summary>
    public class ItemInfo
    {
        /// <summary>
        /// Item Number
        /// <para>Required</para>
        /// </summary>
        public string ItemNumber { get; set; }          //      required  :   item number
        /// <summary>
        /// Quantities in this class are held as text with a point for decimals. Callers must
        /// parse them before doing arithmetic.
        /// </summary>
        public string QtyLine { get; set; }
        public string OrderedQuantity { get; set; }
        public string QTYCANCE { get; set; }

        /// <summary>
        /// Shipped Quantity
        /// <para>Optional if the AutoFullfill Flag is set to '1'</para>
        /// </summary>
        public string ShippedQuantity { get; set; }

        public string RemainingQty { get; set; }

        /// <summary>
        /// Part Item Sequence  'based on Pack Option',
        /// <para>Required Please see ASN Options Document</para>
        /// </summary>
        public string LNITMSEQ { get; set; }

        /// <summary>
        /// Item Description
        /// <para>Optional</para>
        /// </summary>
        public string ItemDescription { get; set; }

        public string UOM { get; set; }
        public string UnitPrice { get; set; }

        /// <summary>
        /// Pack Size
        /// <para>Optional</para>
        /// </summary>
        public string PackSize { get; set; }              //      optional  :   pack size

        /// <summary>
        /// Pack Sequence Number
        /// <para>Required if using 'Pack items Option' else defaulted to '' or zero.</para>
        /// </summary>
        public string PackSeqNum { get; set; }

        public string PalletSeqNum { get; set; }
        /// <summary>
        /// When set, the item is excluded from the shipment.
        /// </summary>
        public bool IgnoredItem { get; set; }
        public bool ItemOvership { get; set; }
        public string QtyShrtOpt { get; set; }

        /// <summary>
        /// Item has lot flag
        /// <para>Optional to determine if we are using LOTS</para>
        /// <para>with any Item.</para>
        /// </summary>
        public bool hasLot { get; set; }                //      flag if item has lot

        public string ItemTrackOp { get; set; }

        public string ACTLSHIP { get; set; }

        public string TotalShipQty { get; set; }

        /// <summary>
        /// Item has serial flag
        /// <para>Optional to determine if item has serial number attached.</para>
        /// </summary>
        public bool hasSerial { get; set; }             //      flag if item has serial number

        /// <summary>
        /// User Defined Field #1.
        /// <para>Optional.</para>
        /// </summary>
        public string UsrDefnd1 { get; set; }

        /// <summary>
        /// User Defined Field #2.
        /// <para>Optional.</para>
        /// </summary>
        public string UsrDefnd2 { get; set; }

        /// <summary>
        /// User Defined Field #3.
        /// <para>Optional.</para>
        /// </summary>
        public string UsrDefnd3 { get; set; }

        /// <summary>
        /// User Defined Field #4.
        /// <para>Optional.</para>
        /// </summary>
        public string UsrDefnd4 { get; set; }

        /// <summary>
        /// User Defined Field #5.
        /// <para>Optional.</para>
        /// </summary>
        public string UsrDefnd5 { get; set; }

        /// <summary>
        /// Back Order Quantity.
        /// <para>Optional.</para>
        /// </summary>
        public string BackOrderQty { get; set; }               //  back order items and quantity

        /// <summary>
        /// Pre Back Order Quantity.
        /// <para>Optional.</para>
        /// </summary>
        public string PreBackOrderQty { get; set; }
    }
}
