using Splat;

namespace QuabeDex.Commons
{
    /// <summary>
    /// Tells Splat and ReactiveUI that the app runs as an app, never inside a unit test runner, so
    /// they use the real main-thread scheduler.
    /// </summary>
    public class SplatModeDetector : IModeDetector
    {
        public bool? InUnitTestRunner()
        {
            return false;
        }
    }
}
