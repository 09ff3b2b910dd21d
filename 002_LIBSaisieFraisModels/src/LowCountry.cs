/*
 * Pairs a country id and name with its currency. The single constructor requires all three, so
 * there is no parameterless one.
 */
namespace LIBSaisieFrais.Models
{
    public class LowCountry
    {
        public long idCountry { get; set; }
        public string name { get; set; }
        public string currency { get; set; }

        public LowCountry(long idCountry, string name, string currency)
        {
            this.idCountry = idCountry;
            this.name = name;
            this.currency = currency;
        }
    }
}
