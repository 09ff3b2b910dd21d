/*
 * Bundles three arrays of service detail models; each array is null until assigned.
 */
namespace LIBSaisieFrais.Models
{
    public class RoadMapCurrentDetailsReturn
    {
        public CurrentDetails[] currentDetails { get; set; }
        public CurrentDetailEffective[] currentDetailEffectives { get; set; }
        public CurrentDetailRice[] currentDetailRiCes { get; set; }
    }   
}
