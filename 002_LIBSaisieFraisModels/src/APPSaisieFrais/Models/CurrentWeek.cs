/*
 * Holds one planned entry as mutable properties with no behaviour. It is declared in
 * APPSaisieFrais.Models rather than LIBSaisieFrais.Models like the other models here.
 */
using System;

namespace APPSaisieFrais.Models
{
    public class CurrentWeek
    {
        public int numWeek { get; set; }
        public Int64 idWorkersServices { get; set; }
        public Int64 idServices { get; set; }
        public string nameShop { get; set; }
        /// <summary>
        /// datePlanned is nullable, while myDate is not and reads as DateTime.MinValue until set;
        /// nothing here ties either date to the string fields beside them.
        /// </summary>
        public DateTime? datePlanned { get; set; }
        public string datePlannedfixe { get; set; }
        public string nameCustomers { get; set; }
        public string nameEnumServiceType { get; set; }
        public string sigleWorkers { get; set; }
        public string hosting { get; set; }
        public string outwardJourney { get; set; }
        public string backJourney { get; set; }
        public string personalMessage { get; set; }
        public string commentText { get; set; }
        public string outwardJourneyText { get; set; }
        public string backJourneyText { get; set; }
        public string hostingText { get; set; }
        public string test { get; set; }
        public DateTime myDate { get; set; }
        public string day { get; set; }
        /// <summary>
        /// The three visibility flags default to false when never assigned.
        /// </summary>
        public bool HebergementVisible { get; set; }
        public bool MessageVisible { get; set; }
        public bool BackVisible { get; set; }
        public string global { get; set; }
    }
}
