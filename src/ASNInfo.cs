/*
 * Holds an ASN type code, carton count, total weight and SOPNumber together.
 */
namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public class ASNInfo
    {
        public int AsnType { get; set; }
        public decimal OfCartons { get; set; }
        public decimal TotalWeight { get; set; }
        public string SOPNumber { get; set; }
    }
}
