using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// Frame that the platform draws with a dashed outline instead of a solid one.
    /// </summary>
    public class DashedBorderFrame : Frame
    {
    }
}
