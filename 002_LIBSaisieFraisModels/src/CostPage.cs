/*
 * Gathers one charge by linking the Category, SubCategory and LowCountry models; each reference
 * stays null until assigned.
 */
using System;

namespace LIBSaisieFrais.Models
{
    public class CostPage
    {
        public string indexName { get; set; }
        public DateTime dateCharge { get; set; }
        public Category category { get; set; }
        public SubCategory subCategory { get; set; }
        public LowCountry country { get; set; }
        public decimal amount { get; set; }
        public string description { get; set; }
        public byte[] picture { get; set; }
    }
}
