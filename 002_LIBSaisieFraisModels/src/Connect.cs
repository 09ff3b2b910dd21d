/*
 * Groups worker identity, company and vehicle data with a pass flag and message, without logic.
 */
using System;

namespace LIBSaisieFrais.Models
{
    public class Connect
    {
        public Int64 idWorker { get; set; }
        public Boolean pass { get; set; }
        public String name { get; set; }
        public String firstname { get; set; }
        public String message { get; set; }
        public String registration { get; set; }
        /// <summary>
        /// Non-nullable, so it reads as DateTime.MinValue when unset.
        /// </summary>
        public DateTime lastCarsKm { get; set; }
        public Int64 mileage { get; set; }
        public Int64 idEnumWorkerType { get; set; }
        public Int64 idCompany { get; set; }
    }
}
