/*
 * Names the powerup kinds, numbered from zero in declaration order.
 */
namespace Fusion
{
    public enum PowerupType
    {
        /// <summary>
        /// Zero, so this is also the default of an unassigned PowerupType.
        /// </summary>
        PelletSmall,
        PelletMedium,
        PelletLarge,
        Fat,
        Tiny,
        Fast,
        Ghost,
        Predator,
        Untouchable,
        Ball,
        Warp,
    }
}
