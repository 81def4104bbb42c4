/*
 * Renders a rounded-square play icon at seven sizes, encodes each as PNG bytes and packs them into
 * one ICO file. Run renders every size first, because the directory written ahead of the image
 * data needs each image's byte length. It returns 0 once the file is written.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BeeldKist.Ui;

/// <summary>
/// Draws BeeldKist's own icon at every size Windows and the installer want —
/// one rule produces all of them: a walnut rounded square holding a
/// cream-coloured play mark, at native resolution at each size.
///
/// Run writes the multi-resolution icon file.
/// </summary>
public static class IconMaker
{
    public static int Run(string path)
    {
        int[] sizes = [16, 24, 32, 48, 64, 128, 256];
        var images = sizes.Select(Render).ToList();

        using var file = File.Create(path);
        using var w = new BinaryWriter(file);
        // The ICO header holds reserved 0, type 1 for icon, then the image count.
        w.Write((short)0); w.Write((short)1); w.Write((short)images.Count);
        // Image data starts after the 6-byte header and one 16-byte entry per image: 6 + 16 × 7 =
        // 118.
        int offset = 6 + 16 * images.Count;
        for (int i = 0; i < images.Count; i++)
        {
            int s = sizes[i];
            // Width and height bytes hold 0 to mean 256, since 256 does not fit in a byte.
            w.Write((byte)(s >= 256 ? 0 : s));
            w.Write((byte)(s >= 256 ? 0 : s));
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write((short)1);
            w.Write((short)32);
            // Each entry gets its PNG length and offset. The offset advances in the same order the
            // images are written below, so every entry points at its own data.
            w.Write(images[i].Length);
            w.Write(offset);
            offset += images[i].Length;
        }
        foreach (var image in images) w.Write(image);
        return 0;
    }

    static byte[] Render(int size)
    {
        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            double s = size;
            // The square is inset 6% on each side; at 256 it spans 15.36 to 240.64.
            var box = new Rect(s * 0.06, s * 0.06, s * 0.88, s * 0.88);
            var walnut = new SolidColorBrush(Color.FromRgb(0x8a, 0x5a, 0x2b));
            var fern   = new SolidColorBrush(Color.FromRgb(0xf1, 0xe6, 0xd8));

            dc.DrawRoundedRectangle(walnut, null, box, s * 0.20, s * 0.20);

            // a faint band across the upper part; below 32 it would only blur
            if (size >= 32)
            {
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(90, 0xf1, 0xe6, 0xd8)), null,
                        new Rect(s * 0.06, s * 0.30, s * 0.88, Math.Max(1, s * 0.035)));
            }

            // The triangle is centred slightly right of and below the middle; at 32 its tip is at
            // x = 16.64 + 6.08.
            double cx = s * 0.52, cy = s * 0.60;
            double r = s * 0.20;
            var mark = new StreamGeometry();
            using (var g = mark.Open())
            {
                g.BeginFigure(new Point(cx - r * 0.7, cy - r), isFilled: true, isClosed: true);
                g.LineTo(new Point(cx + r * 0.95, cy), true, false);
                g.LineTo(new Point(cx - r * 0.7, cy + r), true, false);
            }
            mark.Freeze();
            // The round-joined stroke, 4% of the size, softens and thickens the triangle's
            // corners.
            dc.DrawGeometry(fern, new Pen(fern, s * 0.04) { LineJoin = PenLineJoin.Round }, mark);
        }

        // At 96 DPI one device-independent unit equals one pixel, so the drawing fills exactly
        // size × size pixels.
        var bmp = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
        bmp.Render(visual);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bmp));
        using var ms = new MemoryStream();
        encoder.Save(ms);
        return ms.ToArray();
    }
}
