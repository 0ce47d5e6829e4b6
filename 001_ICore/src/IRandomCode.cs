/*
 * Makes a short verification image. RndNum draws characters with a cryptographic random generator,
 * and GetValidateCode puts the uppercased code in an "rnd" cookie. It then writes a JPEG of the
 * code as the whole HTTP response and ends that response. Setting fontSize, the colours or Imgw
 * after construction changes the image.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Web;

namespace ICore
{
    public class IRandomCode
    {
        public int NumLength;
        public int fontSize =10;

        public Color bgColor =Color.White;
        public Color fontColor=Color.Black;

        /// <summary>
        /// The image is code length times Imgw wide and a fixed 16 pixels high, so four characters
        /// make a 56x16 image.
        /// </summary>
        public  int Imgw = 14; //每字像素

        public IRandomCode()
        {
            NumLength = 4;
        }

        public IRandomCode(int len)
        {
            NumLength = len;
        }

        public void GetValidateCode()
        {
            string validateCode = RndNum(NumLength).ToUpper();
            HttpCookie cookie = new HttpCookie("rnd", validateCode);
            HttpContext.Current.Response.Cookies.Add(cookie);

            Bitmap Img = null;
            Graphics g = null;
            MemoryStream ms = null;
            int w = validateCode.Length * Imgw;
            Img = new Bitmap(w, 16);//重新定义长和高    
            g = Graphics.FromImage(Img);
            g.Clear(bgColor);//擦除画布上原来的图像，替换背景色
            Font f = new Font("仿宋体", fontSize, FontStyle.Bold);//定义字体大小属性
            //定义字体颜色
            SolidBrush s = new SolidBrush(fontColor);
            //在Img上呈现验证码
            g.DrawString(validateCode, f, s, 3, 3);
            ms = new MemoryStream();
            //把图片信息，保存到内存流
            Img.Save(ms, ImageFormat.Jpeg);

            HttpContext.Current.Response.ClearContent();

            HttpContext.Current.Response.ContentType = "image/jpeg";
            HttpContext.Current.Response.BinaryWrite(ms.ToArray());
            g.Dispose();
            f.Dispose();
            s.Dispose();
            ms.Dispose();
            Img.Dispose();

            // Response.End stops the rest of the page, so no other output is appended after the
            // image bytes.
            HttpContext.Current.Response.End();

        }




        /// <summary>
        /// 随机取值
        /// </summary>
        /// <param name="VcodeNum"></param>
        /// <returns></returns>
        private string RndNum(int VcodeNum)
        {
            // The alphabet has 32 symbols: the digits 2 to 9 and the lowercase letters except i
            // and o.
            string allchar = "2,3,4,5,6,7,8,9,a,b,c,d,e,f,g,h,j,k,l,m,n,p,q,r,s,t,u,v,w,x,y,z";


            string[] allcharArray = allchar.Split(',');
            string RndNumCode = "";
            int temp = -1;

            using (RandomNumberGenerator rand = RandomNumberGenerator.Create())
            {
                for (int i = 1; i < VcodeNum + 1; i++)
                {
                    int t = NextIndex(rand, allcharArray.Length);
                    // If two consecutive picks are equal, the whole code restarts by recursion, so
                    // no character repeats back to back. Each pair has a 1 in 32 chance of causing
                    // a restart.
                    if (temp != -1 && temp == t)
                    {
                        return RndNum(VcodeNum);
                    }
                    temp = t;
                    RndNumCode += allcharArray[t];
                }
            }
            return RndNumCode;
        }

        private static int NextIndex(RandomNumberGenerator rand, int max)
        {
            byte[] buffer = new byte[4];
            rand.GetBytes(buffer);
            // Four random bytes are reduced modulo max. With 32 symbols, 2^32 divides evenly, so
            // every index is equally likely.
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)max);
        }
    }
}
