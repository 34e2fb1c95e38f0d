/*
 * Writes data out to files. SaveToCsv turns a sequence of items into a UTF-8 table using one
 * renderer per column, and CreateBitmapFromVisual renders a WPF visual to a PNG image. Both create
 * or overwrite the target file, and IO exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElbeBex.View;

namespace ElbeBex.Diag
{
    public static class ExportHelper
    {
        public static void SaveToCsv<T>(
            IEnumerable<T> items, string fileName, 
            string separator, string shieldSymbol, params CsvColumn<T>[] columns)
        {
            using (var str = new StreamWriter(File.Create(fileName), Encoding.UTF8))
            {
                // The header and every data row end with a separator, because one is written after
                // each column, the last included.
                foreach (var column in columns)
                {
                    str.Write(column.Name);
                    str.Write(separator);
                }
                str.WriteLine();

                foreach (T item in items)
                {
                    foreach (var column in columns)
                    {
                        // A null render becomes an empty cell. Each separator inside a value is
                        // replaced by shieldSymbol so the value cannot split into extra columns:
                        // with ";" and "," the text a;b is written as a,b.
                        string val = column.Render(item) ?? string.Empty;

                        str.Write(val.Replace(separator, shieldSymbol));
                        str.Write(separator);
                    }
                    str.WriteLine();
                }
            }
        }

        public static void CreateBitmapFromVisual(
            this System.Windows.Media.Visual target, string filename, int dpi = 1)
        {
            if (target == null)
                return;

            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);

            // dpi scales pixel size and resolution from 96, so bounds of 200 by 100 with dpi 2
            // give a 400 by 200 bitmap at 192 DPI. The bounds are truncated to integers before
            // scaling.
            var renderTarget = new RenderTargetBitmap((int)bounds.Width * dpi, (int)bounds.Height * dpi, 96 * dpi, 96 * dpi, System.Windows.Media.PixelFormats.Pbgra32);

            System.Windows.Media.DrawingVisual drawingvisual = new System.Windows.Media.DrawingVisual();
            using (System.Windows.Media.DrawingContext context = drawingvisual.RenderOpen())
            {
                var visualBrush = new System.Windows.Media.VisualBrush(target);
                context.DrawRectangle(visualBrush, null, new Rect(new Point(), bounds.Size));
            }

            renderTarget.Render(drawingvisual);
            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(renderTarget));

            using (Stream fileStream = File.Create(filename))
            {
                pngEncoder.Save(fileStream);
            }
        }
    }
}
