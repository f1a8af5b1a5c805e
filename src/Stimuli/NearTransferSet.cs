/*
 * Names the near-transfer sets: three named categories and an audio set.
 */
namespace Stimuli
{
    public enum NearTransferSet
    {
        Animals,
        FruitsAndVeggies,
        Vehicles,
        Audio
    }
}
