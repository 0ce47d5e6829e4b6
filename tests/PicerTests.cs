/*
 * Checks IPicer on bitmaps drawn into a fresh temp folder: thumbnail modes, bounded resizing,
 * watermarks, size attributes and thumbnail names. Draw is public static so ExampleSiteTests can
 * reuse it. GetPicInfo reports through the static Width and Height, so it runs before they are
 * read.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ICore;
using Xunit;

public class PicerTests
{
    static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "picer-" + Guid.NewGuid().ToString("N"))).FullName;

    public static string Draw(string path, int w, int h, Color color, ImageFormat format)
    {
        using (var bmp = new Bitmap(w, h))
        {
            using (var g = Graphics.FromImage(bmp)) g.Clear(color);
            bmp.Save(path, format);
        }
        return path;
    }

    static Size SizeOf(string path)
    {
        using (var img = Image.FromFile(path)) return img.Size;
    }

    [Fact]
    public void ThumbnailModes()
    {
        string src = Draw(Path.Combine(Dir, "big.jpg"), 600, 300, Color.SteelBlue, ImageFormat.Jpeg);
        IPicer.GetPicInfo(src);
        Assert.Equal(600, IPicer.Width);
        Assert.Equal(300, IPicer.Height);
        string t = Path.Combine(Dir, "t.jpg");
        // From a 600x300 source: HW forces 100x100. W keeps the ratio from the width (150 wide,
        // 300*150/600 = 75 high). H keeps it from the height (60 high, 600*60/300 = 120 wide). Cut
        // gives 100x100, and O gives exactly 30x40.
        IPicer.MakeThumbnail(src, t, 100, 100, "HW");
        Assert.Equal(new Size(100, 100), SizeOf(t));
        IPicer.MakeThumbnail(src, t, 150, 100, "W");
        Assert.Equal(new Size(150, 75), SizeOf(t));
        IPicer.MakeThumbnail(src, t, 100, 60, "H");
        Assert.Equal(new Size(120, 60), SizeOf(t));
        IPicer.MakeThumbnail(src, t, 100, 100, "Cut");
        Assert.Equal(new Size(100, 100), SizeOf(t));
        IPicer.MakeThumbnail(src, t, 30, 40, "O");
        Assert.Equal(new Size(30, 40), SizeOf(t));

        // The passed width and height decide which side is held to the limit. With 800 nothing
        // shrinks. 600 over 300 caps the width at 200 (200x100); 300 over 600 caps the height
        // (400x200).
        IPicer.MakeOther(src, t, 600, 300, 800);
        Assert.Equal(new Size(600, 300), SizeOf(t));
        IPicer.MakeOther(src, t, 600, 300, 200);
        Assert.Equal(new Size(200, 100), SizeOf(t));
        IPicer.MakeOther(src, t, 300, 600, 200);
        Assert.Equal(new Size(400, 200), SizeOf(t));
    }

    [Fact]
    public void Watermarks()
    {
        string src = Draw(Path.Combine(Dir, "plain.png"), 800, 200, Color.White, ImageFormat.Png);
        string text = Path.Combine(Dir, "text.png");
        IPicer.AddWater(src, text);
        using (var bmp = new Bitmap(text))
        {
            int green = 0;
            // Sampling every second pixel, over 100 strongly green ones must show the text mark.
            for (int x = 0; x < bmp.Width; x += 2)
                for (int y = 0; y < bmp.Height; y += 2)
                    if (bmp.GetPixel(x, y).G > 100 && bmp.GetPixel(x, y).R < 50) green++;
            Assert.True(green > 100);
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(5, 5).ToArgb());
        }

        string mark = Draw(Path.Combine(Dir, "mark.png"), 20, 10, Color.Red, ImageFormat.Png);
        string pic = Path.Combine(Dir, "pic.png");
        IPicer.AddWaterPic(src, pic, mark);
        using (var bmp = new Bitmap(pic))
        {
            // The 20x10 mark lands in the bottom-right corner, covering x 780 to 799 and y 190 to
            // 199. Pixel (779, 189), just outside it, stays white.
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(799, 199).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(780, 190).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(779, 189).ToArgb());
        }
    }

    [Fact]
    public void LimitsAndSmallNames()
    {
        // The larger side gets the attribute, capped at 600: 500x400 gives width 500, 900x700
        // width 600, and 700x900 height 600.
        Assert.Equal(" width=\"500\"", IPicer.SetLimited("500", "400", 600));
        Assert.Equal(" width=\"600\"", IPicer.SetLimited("900", "700", 600));
        Assert.Equal(" height=\"600\"", IPicer.SetLimited("700", "900", 600));
        Assert.Equal(" width=\"600\"", IPicer.SetLimited("900", "300", 600));
        Assert.Equal(" height=\"600\"", IPicer.SetLimited("300", "900", 600));
        Assert.Equal("/hotel/2026/12/13/abc_small.jpg", IPicer.GetPicSmallName("/hotel/2026/12/13/abc.jpg"));
        Assert.Equal("/hotel/2026/12/13/abc_smalls.jpg", IPicer.GetPicSmallNames("/hotel/2026/12/13/abc.jpg"));
        // A name with no folder comes back unchanged.
        Assert.Equal("abc.jpg", IPicer.GetPicSmallName("abc.jpg"));
        Assert.Equal("abc.jpg", IPicer.GetPicSmallNames("abc.jpg"));
    }
}
