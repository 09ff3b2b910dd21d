/*
 * Holds the detail record of one service as plain properties without logic. It covers the shop,
 * the customer address, contacts, mall access, messages, planned stock, operator count and
 * procedure folder.
 */
using System;

namespace LIBSaisieFrais.Models
{
    public class CurrentDetails
    {
        public Int64 idServices { get; set; }
        public string nameShop { get; set; }
        public string address1Customers { get; set; }
        public string address2Customers { get; set; }
        public string postcodeTown {get; set;}
        public string nameTown { get; set; }
        public string numPhoneCustomers { get; set; }
        public string nameCodeCustomers { get; set; }
        public string nameContact { get; set; }
        public string firstNameContact { get; set; }
        public string numTelMobileContact { get; set; }
        public string mallNameCustomers { get; set; }
        public string mallAccessCustomers { get; set; }
        public string cMallNameCustomers { get; set; }
        public string cMallnumMobileCustomers { get; set; }
        public string overallmessageServices { get; set; }
        public string officeComments { get; set; }
        /// <summary>
        /// stockPlannedServices is a plain int that reads 0 when unset. countOperatorClientServices
        /// is nullable, so an absent count stays distinct from zero.
        /// </summary>
        public int stockPlannedServices { get; set; }
        public int? countOperatorClientServices { get; set; }
        public DateTime? datePlanned { get; set; }
        /// <summary>
        /// These text fields sit beside the numeric ones; nothing here derives one from the other.
        /// </summary>
        public string stockplannedText { get; set; }
        public string opperatorClientServicesText { get; set; }
        public string procedureFolderName {get; set; }
        public string procedureFolderNameLien { get; set; }
    }
}
