/*
 * Holds tax detail, package and item values as plain properties with no logic. The type of each
 * property sets its default: strings start null, ints start 0 and decimals start 0m.
 */
using System.Data.SqlClient;
using Obdalia.Int.Pub.Log;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    /// <summary>
    /// The amounts are decimal, so money values keep exact base-10 digits with no binary
    /// floating-point rounding. The amounts sit in pairs (STAXAMNT with ORSLSTAX, FRTTXAMT with
    /// ORFRTTAX, and so on), but this class never computes one from the other, so each must be set
    /// on its own.
    /// </summary>
    public class TaxInfo
    {
        
        public string TAXDTLID
        {
            set;
            get;
        }

        /// <summary>
        /// The int fields read 0 when unset, so an unset field cannot be told apart from a real
        /// zero.
        /// </summary>
        public int ACTINDX
        {
            set;
            get;
        }
        public int BKOUTTAX
        {
            set;
            get;
        }
        public int TXABLETX
        {
            set;
            get;
        }
        public decimal STAXAMNT
        {
            set;
            get;
        }
        public decimal ORSLSTAX
        {
            set;
            get;
        }
        public decimal FRTTXAMT
        {
            set;
            get;
        }
        public decimal ORFRTTAX
        {
            set;
            get;
        }
        public decimal MSCTXAMT
        {
            set;
            get;
        }
        public decimal ORMSCTAX
        {
            set;
            get;
        }
        public decimal TAXDTSLS
        {
            set;
            get;
        }
        public decimal ORTOTSLS
        {
            set;
            get;
        }
        public decimal TDTTXSLS
        {
            set;
            get;
        }
        public decimal ORTXSLS
        {
            set;
            get;
        }
        public decimal TXDTOTTX
        {
            set;
            get;
        }
        public decimal OTTAXPON
        {
            set;
            get;
        }
        
        
    }

    /// <summary>
    /// The identifiers are strings, so leading zeros in a UCC128 value or tracking number are kept;
    /// a numeric type would drop them.
    /// </summary>
    public class PackageInfo
    {
        public string UCC128
        {
            set;
            get;
        }
        public string TrackingNumber
        {
            set;
            get;
        }
        public string PackSize
        {
            set;
            get;
        }
        
    }

    /// <summary>
    /// These three names also appear on InventoryItem and CatalogItem, but the classes are separate
    /// and nothing here converts one into another.
    /// </summary>
    public class Item
    {
        public string ITEMNMBR
        {
            set;
            get;

        }
        public string ITEMDESC
        {
            set;
            get;

        }
        public string ITMSHNAM
        {
            set;
            get;

        }
    }
}
