/*
 * Builds the palettes shown in the palette window from a shared resource dictionary of colors.
 * Each color key is split into a palette name and a three-character variant suffix, and variants
 * with the same name are grouped into one palette. Each group is then sorted by variant number,
 * highest first, before being added to the bound collection.
 */
using Microsoft.Win32;
using Prism.Mvvm;
using Ralvirix.EasyModel.Clients;
using Ralvirix.EasyModel.Models;
using Ralvirix.Environment.Mvvm;
using Ralvirix.Models;
using Ralvirix.UiShared.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Ralvirix.ViewModels
{
    public class ColorPaletteWindowViewModel : ViewModelBase
    {
        public ObservableCollection<ColorPalette> ColorPalettes { get; }

        public ColorPaletteWindowViewModel()
        {
            this.ColorPalettes = new ObservableCollection<ColorPalette>();
            // The dictionary is loaded from the Ralvirix.Environment assembly by pack URI when
            // Source is set, so a missing resource makes the constructor fail.
            var resources = new ResourceDictionary() {Source = new Uri("pack://application:,,,/Ralvirix.Environment;component/Styles/RalvirixColors.xaml", UriKind.Absolute)};
            var palettes = new List<ColorPalette>();

            foreach (var name in resources.Keys)
            {
                // The cast assumes every key is a string; a key of any other type throws
                // InvalidCastException.
                var nameString = (string)name;
                // Keys of three characters or fewer are skipped, as are values that are not
                // colors; for example "Blue500" gives palette "Blue" and variant 500.
                if (nameString.Length > 3)
                {
                    if (resources[name] is System.Windows.Media.Color color)
                    {
                        var paletteName = nameString.Substring(0, nameString.Length - 3);
                        var variantString = nameString.Substring(nameString.Length - 3);
                        // ColorVariant stores a System.Drawing color, so the WPF color is
                        // converted channel by channel, keeping alpha.
                        var drawColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                        var variant = new ColorVariant(variantString, drawColor);
                        // Linear lookup by exact, case-sensitive name; each new name starts a
                        // palette holding its first variant.
                        var palette = palettes.Where(p => p.Name == paletteName).FirstOrDefault();
                        if (palette == null)
                        {
                            palettes.Add(new ColorPalette
                            {
                                Name = paletteName,
                                Variants = new List<ColorVariant>()
                                {
                                    variant
                                }
                            });
                        }
                        else
                        {
                            palette.Variants.Add(variant);
                        }

                    }
                }


            }

            foreach (var palette in palettes)
            {
                // Descending order puts 900 before 100; suffixes that did not parse keep Variant 0
                // and so sort after every positive variant.
                palette.Variants = palette.Variants.OrderByDescending(v => v.Variant).ToList();
                ColorPalettes.Add(palette);
            }
        }

    }
}
