using System;
using Launcher.Common;
using NDesk.Options;
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;

namespace Launcher
{
    /// <summary>
    /// Flags: each value is its own bit, so Error | Ipc = 10.
    /// </summary>
    [Flags]
    internal enum Logs
    {
        None = 0,
        Debug = 1,
        Error = 2,
        Input = 4,
        Ipc = 8
    }
}
