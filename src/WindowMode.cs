/*
 * Lists three display modes, numbered 0 to 2 in declaration order.
 */
namespace Launcher
{
    internal enum WindowMode
    {
        BorderlessWindow,
        Window,
        Fullscreen
    }
}
