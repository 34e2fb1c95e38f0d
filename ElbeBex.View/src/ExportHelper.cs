/*
 * Exports data to files. SaveToCsv writes items as a delimited text table whose columns are
 * CsvColumn name and getter pairs, and CreateBitmapFromVisual renders a WPF visual to a PNG image.
 * Both create their file, overwriting any existing one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElbeBex.View
{
    /// <summary>
    /// Pairs a header name with a function that turns one item into its cell text.
    /// </summary>
    public class CsvColumn<T>
    {
        private readonly Func<T, string> _getter;

        public string Name { get; }


        public CsvColumn(string name, Func<T, string> getter)
        {
            Name = name;
            _getter = getter;
        }

        public string Render(T val)
        {
            return _getter(val);
        }
    }

    public static class ExportHelper
    {
        public static void SaveToCsv<T>(this IEnumerable<T> items, string fileName, string separator, string shieldSymbol, params CsvColumn<T>[] columns)
        {
            using (var f = new StreamWriter(File.Create(fileName), Encoding.UTF8))
            {
                // Every cell, header or data, is followed by the separator, so each line ends with
                // one.
                foreach (var info in columns)
                {
                    f.Write(info.Name);
                    f.Write(separator);
                }

                f.WriteLine();

                foreach (var msg in items)
                {
                    foreach (var info in columns)
                    {
                        // A null cell becomes empty, and separators inside a value are replaced by
                        // shieldSymbol: with separator ";" and shield ",", the value "a;b" is
                        // written as "a,b".
                        var value = info.Render(msg) ?? string.Empty;
                        f.Write(value.Replace(separator, shieldSymbol));
                        f.Write(separator);
                    }

                    f.WriteLine();
                }
            }
        }

        public static void CreateBitmapFromVisual(this Visual target, string filename, int dpi = 1)
        {
            if (target == null)
                return;

            var bounds = VisualTreeHelper.GetDescendantBounds(target);
            // dpi is a scale factor on 96 DPI. With dpi 2, a visual 100.7 by 50 becomes a 200 by
            // 100 pixel image at 192 DPI, because the size is truncated to an integer before
            // scaling.
            var renderTarget = new RenderTargetBitmap((int)bounds.Width * dpi, (int)bounds.Height * dpi, 96 * dpi, 96 * dpi, PixelFormats.Pbgra32);
            var visual = new DrawingVisual();

            using (var context = visual.RenderOpen())
            {
                var visualBrush = new VisualBrush(target);
                context.DrawRectangle(visualBrush, null, new Rect(new Point(), bounds.Size));
            }

            renderTarget.Render(visual);

            var bitmapEncoder = new PngBitmapEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTarget));
            using (Stream stm = File.Create(filename))
            {
                bitmapEncoder.Save(stm);
            }
        }
    }
}
