namespace Launcher
{
    /// <summary>
    /// Defines the current status of the FFXI Launcher application.
    /// </summary>
    internal enum ApplicationStatus
    {
        /// <summary>
        /// The application is initializing.
        /// </summary>
        Initializing = 0,

        /// <summary>
        /// The application is running, but is not doing anything.
        /// </summary>
        Running = 1,

        /// <summary>
        /// The application is running and is launching FFXI.
        /// </summary>
        Launching = 2,

        /// <summary>
        /// The application is running and is attempting to close.
        /// </summary>
        Closing = 3,

        /// <summary>
        /// The application has closed.
        /// </summary>
        Closed = 4,
    }
}
