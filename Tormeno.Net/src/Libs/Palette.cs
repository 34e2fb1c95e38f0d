/*
 * Provides a named list of colors. Each entry wraps a color with a name and passes its RGBA
 * through. Entries keep insertion order and can be found by name or by position.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tormeno.Net.Libs
{
    public class PaletteColor : iColor
    {
        public PaletteColor(string name, iColor c)
        {
            Name = name;
            Color = c;
        }

        public string Name { get; private set; }
        public iColor Color { get; private set; }

        public uint RGBA { get { return Color.RGBA; } }
    }

    public class Palette
    {
        public void add(string name, iColor c)
        {
            // Duplicate names are allowed, so the name lookup returns the earliest one added.
            items.Add(new PaletteColor(name, c));
        }

        /// <summary>
        /// Returns null when no entry has the name; the integer indexer throws when out of range
        /// instead.
        /// </summary>
        public PaletteColor this[string name] { get { return items.FirstOrDefault(it => name == it.Name); } }
        public PaletteColor this[int inx] { get { return items[inx]; } }

        public int Count { get { return items.Count; } }
        public IEnumerable<PaletteColor> Colors { get { return items; } }

        private List<PaletteColor> items = new List<PaletteColor>();
    }
}
