/*
 * Pairs a charge category id with its name; the only constructor needs both values.
 */
namespace LIBSaisieFrais.Models
{
    public class Category
    {
       public int IdEnumChargeCategory { get; set; }
       public string name { get; set; }

        public Category(int idEnumChargeCategory, string name)
        {
            this.IdEnumChargeCategory = idEnumChargeCategory;
            this.name = name;
        }
    }
}
