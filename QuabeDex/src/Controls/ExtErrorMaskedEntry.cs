using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// ExtErrorEntry whose text is laid into Mask as it is typed: each X in the mask takes one typed
    /// character and every other mask character is put in by the entry. With Mask "XXX-XX",
    /// typing 12345 gives 123-45; characters past the mask are dropped.
    /// </summary>
    public class ExtErrorMaskedEntry : ExtErrorEntry
    {
        public static readonly BindableProperty MaskProperty =
            BindableProperty.Create(nameof(Mask), typeof(string), typeof(ExtErrorMaskedEntry), string.Empty,
                propertyChanged: (b, o, n) => ((ExtErrorMaskedEntry)b).ApplyMask());

        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        public ExtErrorMaskedEntry()
        {
            TextChanged += (s, e) => ApplyMask();
        }

        private void ApplyMask()
        {
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(Text))
                return;

            // The typed characters are the text less the mask's own literals.
            var literals = Mask.Where(c => c != 'X').ToArray();
            var typed = new Queue<char>(Text.Where(c => !literals.Contains(c)));
            var masked = new StringBuilder();

            foreach (var c in Mask)
            {
                if (typed.Count == 0)
                    break;
                masked.Append(c == 'X' ? typed.Dequeue() : c);
            }

            // Setting the same text raises no further TextChanged, so this settles in one pass.
            if (masked.ToString() != Text)
                Text = masked.ToString();
        }
    }
}
