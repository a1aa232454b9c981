namespace QuabeDex.Commons
{
    /// <summary>
    /// Facts about the device that the screens size themselves by.
    /// </summary>
    public static class AppProperties
    {
        /// <summary>
        /// The screen's width in device-independent units; the platform sets it at start, and a
        /// common phone width stands until then.
        /// </summary>
        public static double ScreenWidth { get; set; } = 360;
    }
}
