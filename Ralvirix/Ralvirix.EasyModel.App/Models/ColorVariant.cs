/*
 * Pairs a numeric shade variant with a System.Drawing color and exposes the color as an RGB hex
 * code.
 */
using System.Drawing;
using System.Windows;

namespace Ralvirix.Models
{
    public class ColorVariant
    {
        public int Variant { get; set; }
        public Color Color { get; set; }
        /// <summary>
        /// Alpha is dropped; for example R=255, G=128, B=0 gives "#FF8000".
        /// </summary>
        public string ColorCode => $"#{Color.R:X2}{Color.G:X2}{Color.B:X2}";

        public ColorVariant(int variant, Color color)
        {
            this.Variant = variant;
            this.Color = color;
        }

        public ColorVariant(string variantText, Color color)
        {
            // If the text is not an integer, neither property is set, so Variant stays 0 and Color
            // stays the default color.
            if (int.TryParse(variantText, out var variant))
            {
                this.Variant = variant;
                this.Color = color;
            }
        }
    }
}
