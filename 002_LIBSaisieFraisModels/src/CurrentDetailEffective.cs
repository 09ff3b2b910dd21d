/*
 * Describes one role needed for a service, with an operator count and an optional start time,
 * without logic.
 */
using System;

namespace LIBSaisieFrais.Models
{
    public class CurrentDetailEffective
    {
        public Int64 idServices { get; set; }
        public string role { get; set; }
        public int countOperatorsNeeded { get; set; }
        public DateTime? startTime { get; set; }
        public string datePlannedtime { get; set; }
    }
}
