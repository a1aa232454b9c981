namespace QuabeDex.NativeFeatures
{
    public interface IDeviceDisplay
    {
        /// <summary>
        /// The diagonal of the whole physical screen, in inches.
        /// </summary>
        double GetScreenSizeInInches();
    }
}
