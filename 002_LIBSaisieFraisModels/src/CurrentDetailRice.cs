/*
 * Names one worker attached to a service, with a nullable planned date and a separate
 * datePlannedtime string.
 */
using System;

namespace LIBSaisieFrais.Models
{
    public class CurrentDetailRice
    {
        public Int64 idServices { get; set; }
        public string firstname { get; set; }
        public string name { get; set; }
        public string sigleWorkers { get; set; }
        public DateTime? datePlanned { get; set; }
        public string datePlannedtime { get; set; }
    }
}
