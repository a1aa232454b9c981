namespace QuabeDex.NativeFeatures
{
    /// <summary>
    /// The running app's process on the device.
    /// </summary>
    public interface IApplicationProcess
    {
        /// <summary>
        /// Ends the app's process at once.
        /// </summary>
        void Terminate();
    }
}
