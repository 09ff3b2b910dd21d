/*
 * Worker categories, each with a fixed numeric value from 1 to 4.
 */
namespace APPSaisieFrais.Enums
{
    public enum EnumWorkerType
    {
        RI = 1,
        COMMERCIAL = 2,
        DIRECTEUR = 3,
        MANAGEMENT = 4
    }
}
