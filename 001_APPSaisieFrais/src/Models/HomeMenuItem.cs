/*
 * Side-menu entries; NavigateFromMenu maps each Id to its page and unknown values to HomePage.
 */
namespace APPSaisieFrais.Models
{
    public enum MenuItemType
    {
        HomePage,
        ListCost,
        MileageCost,
        EditKm,
        RoadMap
    }

    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Title { get; set; }
    }
}
