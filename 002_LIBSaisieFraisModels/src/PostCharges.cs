/*
 * Gathers one charge's ids, date, amounts, VAT, worker count and picture extension, and holds no
 * picture bytes itself.
 */
using System;

namespace LIBSaisieFrais.Models
{
    public class PostCharges
    {
        /// <summary>
        /// Worker and category ids are int here. Type and country ids are long, like
        /// SubCategory.IdEnumChargeType and LowCountry.idCountry.
        /// </summary>
        public int idWorker { get; set; }
        public int idCategory { get; set; }
        public long idType { get; set; }
        public long idCountry { get; set; }
        public DateTime dateCharge { get; set; }
        public decimal amount { get; set; }
        public int? overnight { get; set; }
        public decimal VATamount { get; set; }
        public string description { get; set; }
        public string itemName { get; set; }
        public string pictureExtension { get; set; }
        public int nbWorker { get; set; }
        public bool onlygetvat { get; set; }
    }
}
