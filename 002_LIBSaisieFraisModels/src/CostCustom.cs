/*
 * Holds one charge with amount, title, status and optional picture bytes, without logic.
 */
using System;

namespace LIBSaisieFrais.Models
{
    public class CostCustom
    {
        /// <summary>
        /// Kept separately from dateCharges; nothing here keeps the two in step.
        /// </summary>
        public string dateCharge { get; set; }
        public DateTime dateCharges { get; set; }
        public Decimal amount { get; set; }
        public string title { get; set; }
        public string index { get; set; }
        public Byte[] picture { get; set; }
        public string pictureExtension { get; set; }
        public string statut { get; set; }
    }
}
