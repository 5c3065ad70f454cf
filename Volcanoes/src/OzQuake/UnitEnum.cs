/*
 * Distance unit choice, where None is -1 so Kilometers is zero.
 */
namespace OzQuake
{
    public enum UnitEnum
    {
        None = -1,
        Kilometers = 0,
        Miles = 1
    }
}
