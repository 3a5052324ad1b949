/*
 * Auto is -1, so JP, US and EU take 0, 1 and 2.
 */
namespace Launcher
{
    internal enum Region
    {
        Auto = -1,
        JP,
        US,
        EU
    }
}
