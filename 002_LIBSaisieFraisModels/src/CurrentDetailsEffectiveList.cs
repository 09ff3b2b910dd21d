/*
 * Lists one worker on a service with agency, phone and a background colour string, without logic.
 */
using System;

namespace LIBSaisieFrais.Models
{
    public class CurrentDetailsEffectiveList
    {
        public Int64 IdServices { get; set; }
        public string Firstname { get; set; }
        public string Name { get; set; }
        public string SigleWorkers { get; set; }
        /// <summary>
        /// Not nullable here, so it reads DateTime.MinValue when unset.
        /// </summary>
        public DateTime DatePlanned { get; set; }
        public string DatePlannedString { get; set; }
        public string Agence { get; set; }
        public string Phone { get; set; }
        public string BackgroudColor { get; set; }
    }
}
