/*
 * Image helpers built on System.Drawing. They read an image's size into the thread-static Width
 * and Height, write JPEG thumbnails in several sizing modes, stamp a text or picture watermark,
 * build an HTML size attribute, and derive thumbnail file names. GetPicInfo, also called by the
 * url constructor, sets Width and Height, and callers read them afterwards on the same thread
 * before the next call overwrites them. MakeOther picks a MakeThumbnail mode from dimensions the
 * caller supplies.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Web;

namespace ICore
{
    public class IPicer
    {
         /// <summary>
         /// Because the field is ThreadStatic, each thread has its own copy starting at 0, so
         /// requests on different threads don't see each other's sizes.
         /// </summary>
         [ThreadStatic]
         public static int Width;//大图宽
         [ThreadStatic]
         public static int Height;//大图高

         public IPicer()
         {

         }

         public IPicer(string url)
         {
             GetPicInfo(url);
         }

         /// <summary>
         /// 获取图片宽高
         /// </summary>
         /// <param name="url"></param>
         public   static   void GetPicInfo(string url)
         {
             Image img = Image.FromFile(url);
             Width = img.Width;
             Height = img.Height;

             // Image.FromFile keeps the file locked until Dispose, so the image is released right
             // after the sizes are read.
             img.Dispose();
         }

         /// <summary>
         /// 制作图片缩略图
         /// </summary>
         /// <param name="originalImagePath">原图</param>
         /// <param name="thumbnailPath">小图</param>
         /// <param name="width">宽</param>
         /// <param name="height">高</param>
         /// <param name="mode">模式HW/W/H/Cut/O</param>
         public static   void MakeThumbnail(string originalImagePath, string thumbnailPath, int width, int height, string mode)
         {
             Image originalImage = Image.FromFile(originalImagePath);
             int towidth = width;
             int toheight = height;

             int x = 0;
             int y = 0;
             int ow = originalImage.Width;
             int oh = originalImage.Height;

             // HW stretches the image to exactly width by height. W keeps the width and scales the
             // height, so 800x600 at width 200 gives 200x150. H does the reverse. Cut crops a
             // centred region with the target aspect ratio, then scales it. "O" or any unknown
             // mode draws the whole image at width by height, the same as HW.
             switch (mode)
             {
                 case "HW": //指定高宽缩放（可能变形）                
                     break;
                 case "W": //指定宽，高按比例                     
                     toheight = originalImage.Height * width / originalImage.Width;
                     break;
                 case "H": //指定高，宽按比例
                     towidth = originalImage.Width * height / originalImage.Height;
                     break;
                 case "Cut": //指定高宽裁减（不变形） 
                     // In Cut mode, 800x400 into 200x200 has ratio 2 > 1. That gives oh = 400, ow
                     // = 400*200/200 = 400 and x = (800-400)/2 = 200, so the centre square
                     // 200..600 is used. Integer division can drop a pixel of the crop.
                     if ((double)originalImage.Width / originalImage.Height > (double)towidth / toheight)
                     {
                         oh = originalImage.Height;
                         ow = originalImage.Height * towidth / toheight;
                         y = 0;
                         x = (originalImage.Width - ow) / 2;
                     }
                     else
                     {
                         ow = originalImage.Width;
                         oh = originalImage.Width * height / towidth;
                         x = 0;
                         y = (originalImage.Height - oh) / 2;
                     }
                     break;
                 default:
                     break;
             }

             //新建一个bmp图片
             Image btm = new System.Drawing.Bitmap(towidth, toheight);

             //新建一个画板
             Graphics g = System.Drawing.Graphics.FromImage(btm);
            //设置高质量插值法
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            //设置高质量,低速度呈现平滑程度
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            //清空画布并以透明背景色填充
            g.Clear(Color.Transparent);
             
             // The source rectangle (x, y, ow, oh) is scaled into the whole target bitmap.
             g.DrawImage(originalImage, new System.Drawing.Rectangle(0, 0, towidth, toheight), new System.Drawing.Rectangle(x, y, ow, oh), System.Drawing.GraphicsUnit.Pixel);

             // The finally block disposes the bitmap, the graphics and the original even when Save
             // fails, and the failure still reaches the caller.
             try
             {
                 //以jpg格式保存缩略图
                 btm.Save(thumbnailPath, System.Drawing.Imaging.ImageFormat.Jpeg);
             }
             catch (Exception e)
             {
                 throw e;
             }
             finally
             {
                 btm.Dispose();
                 g.Dispose();
                 originalImage.Dispose();
             }

         }

         /// <summary>
         /// When both w and h are below wh, mode "O" redraws at w by h, so the size stays the same.
         /// Otherwise the box is wh by wh: a wider image uses "W" and a taller one uses "H", and a
         /// square uses "W". For example 1000x500 with wh 200 gives 200x100, assuming w and h match
         /// the file.
         /// </summary>
         public   static void MakeOther(string path, string small, int w, int h, int wh)
         {
             //生成相应比例类型
             if (w < wh && h < wh) //宽高都小　原图输出
             {
                 MakeThumbnail(path, small, w, h, "O");
             }
             else if (w > h) //加长通向　按高限制
             {
                 MakeThumbnail(path, small, wh, wh, "W");
             }
             else if (w < h) //加宽通向　按宽限制
             {
                 MakeThumbnail(path, small, wh, wh, "H");
             }
             else if (w == h) //宽高平均
             {
                 MakeThumbnail(path, small, wh, wh, "W");
             }



         }

         /// <summary>
        /// 文字加水印
        /// </summary>
        /// <param name="Path">原图</param>
        /// <param name="Path_sy">加水印后</param>
         public static   void AddWater(string Path, string Path_sy)
        {
            // The image is drawn onto itself, then the text goes in 60-point green Verdana at (35,
            // 35). Path_sy must differ from Path, because FromFile keeps the source file locked
            // until the final Dispose.
            string addText = "photosite.example";
            System.Drawing.Image image = System.Drawing.Image.FromFile(Path);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image);
            g.DrawImage(image, 0, 0, image.Width, image.Height);
            System.Drawing.Font f = new System.Drawing.Font("Verdana", 60);

            System.Drawing.Brush b = new System.Drawing.SolidBrush(System.Drawing.Color.Green);

            g.DrawString(addText, f, b, 35, 35);

            f.Dispose();
            b.Dispose();
            g.Dispose();
            image.Save(Path_sy);
            image.Dispose();

        }
        /// <summary>
        /// 图片加水印
        /// </summary>
        /// <param name="Path">原图路径</param>
        /// <param name="Path_syp">保存路径</param>
        /// <param name="Path_sypf">水印图路径</param>
        public static void AddWaterPic(string Path, string Path_syp, string Path_sypf)
        {
            System.Drawing.Image image = System.Drawing.Image.FromFile(Path);
            System.Drawing.Image copyImage = System.Drawing.Image.FromFile(Path_sypf);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image);
            // The overlay keeps its natural size and is anchored at the bottom-right corner. If it
            // is larger than the base image, the negative offset cuts off its left or top.
            g.DrawImage(copyImage, new System.Drawing.Rectangle(image.Width - copyImage.Width, image.Height - copyImage.Height, copyImage.Width, copyImage.Height), 0, 0, copyImage.Width, copyImage.Height, System.Drawing.GraphicsUnit.Pixel);
            g.Dispose();
            copyImage.Dispose();
            image.Save(Path_syp);
            image.Dispose();
        }

         /// <summary>
         /// 自动生成图片宽高
         /// </summary>
         /// <param name="width"></param>
         /// <param name="height"></param>
         /// <param name="limited"></param>
         /// <returns></returns>
         public static string SetLimited(string width, string height, int limited)
         {
             string pictext = "";
             // Returns an HTML attribute that limits the larger side to limited. For 800x500 with
             // limit 600 it gives width="600", for 500x900 it gives height="600", and when both
             // sides are within the limit the original width is returned. Equal sides over the
             // limit give height. Convert.ToInt32 throws FormatException on non-numeric text.
             if (Convert.ToInt32(width) <= limited && Convert.ToInt32(height) <= limited)//都小于600
             {
                 pictext = " width=\"" + width + "\"";//原样输出
             }
             else if (Convert.ToInt32(width) > limited && Convert.ToInt32(height) > limited)//宽、高都大于600
             {
                 //按比例限制大小在600以内
                 if (Convert.ToInt32(width) > Convert.ToInt32(height))
                     pictext = " width=\"" + limited + "\"";
                 else pictext = " height=\"" + limited + "\"";
             }
             else//一个大于，一个小于600
             {
                 if (Convert.ToInt32(width) > limited)
                     pictext = " width=\"" + limited + "\"";
                 else pictext = " height=\"" + limited + "\"";
             }
             return pictext;
         }

        /// <summary>
        /// 获取小图
        /// </summary>
        /// <param name="pic"></param>
        /// <returns></returns>
        public static string GetPicSmallName(string pic)
        {
            // "_small" is inserted before the extension. If the last dot is missing or before
            // index 10, the name is returned unchanged. So "/pic/a.jpg" stays as it is, while
            // "D:\web\img\a.jpg" becomes "D:\web\img\a_small.jpg".
            int i = pic.LastIndexOf(".");
            if (i < 10)
            {
                return pic;
            }
            else
                return pic.Substring(0, i) + "_small" + pic.Substring(i, pic.Length - i);
        }

        /// <summary>
        /// The same index rule applies with "_smalls"; IUper uses this name for the medium-size
        /// thumbnail.
        /// </summary>
        public static string GetPicSmallNames(string pic)
        {
            int i = pic.LastIndexOf(".");
            if (i < 10)
            {
                return pic;
            }
            else
                return pic.Substring(0, i) + "_smalls" + pic.Substring(i, pic.Length - i);
        }


    }


}
