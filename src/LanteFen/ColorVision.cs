/*
 * Lists colour vision modes with fixed integer values, Normal being zero.
 */
namespace LanteFen
{
    internal enum ColorVision
    {
        Normal = 0,
        Protanopia = 1,
        Deuteranopia = 2,
        Tritanopia = 3,
    }
}
