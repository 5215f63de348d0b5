/*
 * Holds order, shipment and order-validation data as plain classes of auto-implemented string
 * properties with no logic, checks or defaults. Every property starts as null until a caller
 * assigns it. Values such as weights, quantities, freight and dates are stored as text, so any
 * caller that needs numbers or dates must parse them and handle empty or malformed text.
 */
namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    /// <summary>
    /// OrderHeader applies no relation between its properties; for example, PO and OrderNumber are
    /// set independently and nothing checks that they match.
    /// </summary>
    public class OrderHeader
    {
        public string PO
        {
            set;
            get;
        }

        public string OrderNumber
        {
            set;
            get;
        }

        public string OrderWeight
        {
            set;
            get;
        }

        public string StoreNumber
        {
            get;
            set;
        }

        public string MarkForCode
        {
            get;
            set;
        }

        public string ShipToType
        {
            get;
            set;
        }

        public string Department
        {
            get;
            set;
        }

        public string OrderLadingQuantity
        {
            set;
            get;
        }

        public string CustomField1
        {
            set;
            get;
        }

        public string CustomField2
        {
            set;
            get;
        }

        /// <summary>
        /// This is a string here, while TxnInfo.SOPTYPE is an int, so moving a value between the
        /// two needs an explicit conversion.
        /// </summary>
        public string SOPType
        {
            set;
            get;
        }

        public string Freight
        {
            set;
            get;
        }

        public string PackageStatus
        {
            set;
            get;
        }

        public string UsrDefnd1
        {
            set;
            get;
        }

        public string UsrDefnd2
        {
            set;
            get;
        }

        public string UsrDefnd3
        {
            set;
            get;
        }

        public string UsrDefnd4
        {
            set;
            get;
        }

        public string UsrDefnd5
        {
            set;
            get;
        }

        /// <summary>
        /// The property name is kept exactly as written, so renaming it breaks every caller and any
        /// name-based mapping that uses it.
        /// </summary>
        public string OverrridInoviceQtyWithQtyfulfi
        {
            set;
            get;
        }
        public string BatchNum
        {
            set;
            get;
        }
    }


    /// <summary>
    /// Only plain values are held here. GrossWeight has no unit of its own; it is read together
    /// with GrossWeightUOM.
    /// </summary>
    public class ShipmentHeader
    {
        public string ShipType { set; get; }
        public string AccountingID { set; get; }
        public string ShipmentID { set; get; }
        public string Description { set; get; }
        public string SCAC { set; get; }
        public string BillofLading { set; get; }
        /// <summary>
        /// Held as text in whatever format the source supplies; no date format is enforced.
        /// </summary>
        public string RequestedShipDate { set; get; }
        public string ShipToName { set; get; }
        public string ShipToAddressLineOne { set; get; }
        public string ShipToCity { set; get; }
        public string ShipToState { set; get; }
        public string ShipToZip { set; get; }
        public string ShiptoAddressCode { set; get; }
        public string CarrierPro { get; set; }
        public string ShipVia { set; get; }
        public string ScheduledDelivery { set; get; }
        public string PackagingType { set; get; }
        public string GrossWeight { set; get; }
        public string GrossWeightUOM { set; get; }
        public string NumberofCartonsShipped { set; get; }
        public string CarrierTrailer { set; get; }
        public string TrailerInitital { set; get; }
        public string DCCode { set; get; }
        public string TransportationMethod { set; get; }
        public string OvershipTrigger { set; get; }
    }

    /// <summary>
    /// Holds only an order number, so passing one of these carries no other order data.
    /// </summary>
    public class ValidationInfoForOrder
    {
        public string OrderNumber { set; get; }
    }

}
