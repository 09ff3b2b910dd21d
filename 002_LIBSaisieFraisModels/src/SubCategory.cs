/*
 * Describes a charge type by name, maximum refunded amount and Vat, all set through the only
 * constructor.
 */
namespace LIBSaisieFrais.Models
{
    public class SubCategory
    {
        public long IdEnumChargeType { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Stored as double, so comparing it with the decimal amounts in CostPage or PostCharges
        /// needs an explicit conversion.
        /// </summary>
        public double AmountRefundedMax { get; set; }
        public double Vat { get; set; }
        public SubCategory(long idEnumChargeType, string name, double amountRefundedMax, double vat)
        {
            this.IdEnumChargeType = idEnumChargeType;
            this.Name = name;
            this.AmountRefundedMax = amountRefundedMax;
            this.Vat = vat;
        }
    }
}
