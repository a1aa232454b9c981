/*
 * Extends Grid with a bindable array of gradient colours. It defaults to a single transparent
 * colour, so an unset grid has no visible gradient.
 */
namespace Lorvobex.Controls
{
  using Xamarin.Forms;

  public class GradientGrid : Grid
  {
    /// <summary>
    /// The default array instance is created once and is the same default for every GradientGrid,
    /// so it should be replaced rather than changed in place.
    /// </summary>
    public static readonly BindableProperty GradientColorsProperty =
      BindableProperty.Create(nameof(GradientColors), typeof(Color[]), typeof(GradientGrid), new[] { Color.Transparent });

    public Color[] GradientColors
    {
      get
      {
        return (Color[])GetValue(GradientColorsProperty);
      }

      set
      {
        SetValue(GradientColorsProperty, value);
      }
    }
  }
}
