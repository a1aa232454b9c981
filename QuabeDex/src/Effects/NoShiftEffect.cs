using Xamarin.Forms;

namespace QuabeDex.Effects
{
    /// <summary>
    /// Asks the platform to keep every bottom tab's label shown, so the tabs do not shift when one
    /// is selected. A platform with no effect registered under this id leaves the tabs as they are.
    /// </summary>
    public class NoShiftEffect : RoutingEffect
    {
        public NoShiftEffect() : base("QuabeDex.NoShiftEffect")
        {
        }
    }
}
