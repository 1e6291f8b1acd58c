/*
 * Named group of color variants, built and sorted by the palette window's view model.
 */
using System.Collections.Generic;

namespace Ralvirix.Models
{
    public class ColorPalette
    {
        public string Name { get; set; }
        public List<ColorVariant> Variants { get; set; }
    }
}
