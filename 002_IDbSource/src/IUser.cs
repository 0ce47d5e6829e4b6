/*
 * Reads user-center data and checks whether the current web request comes from a logged-in user.
 * The uid is read lazily from a request cookie the first time Uid is used, or is set through
 * GetUserUid(string), and isgetuid then keeps it fixed for the instance. ChkIsPost compares the
 * cookie password with the stored U_Pwd, found by a parameterized GetScalar on the shared command.
 */
using System;
using System.Configuration;
using System.Text;
using System.Web;

namespace IDbSource
{
    /// <summary>
    /// 用户中心的数据访问接口IUser，用于读取用户中心的数据库
    /// </summary>
    public class IUser : Helper
    {
        private string uid;

        /// <summary>
        /// Once true, the cookie is no longer read, so a uid set through GetUserUid(string) is
        /// kept.
        /// </summary>
        private bool isgetuid = false;

        /// <summary>
        /// 创建对象
        /// </summary>
        public IUser()
        {
            if (ConfigurationManager.ConnectionStrings["SqlCenter"] != null)
                this.ConnString = ConfigurationManager.ConnectionStrings["SqlCenter"].ConnectionString;
        }
        /// <summary>
        /// 创建对象，并赋值数据库连接字符串
        /// </summary>
        /// <param name="str">数据库连接字符串</param>
        public IUser(string str)
        {
            this.ConnString = str;
        }



        /// <summary>
        /// 当前应访问的数据库的UID，从cookies中添加
        /// </summary>
        public string Uid
        {
            get
            {
                // Needs HttpContext.Current on the first read unless GetUserUid(string) ran first.
                ChkGetUserUid();
                return uid;
            }
        }



        #region 检查各个属性是否指定的设置
        /// <summary>
        /// 检查是否已经获取了用户Uid
        /// </summary>
        private void ChkGetUserUid()
        {
            if (!isgetuid)
            {
                GetUserUid();
            }
        }


        #endregion 检查各个属性是否指定的设置


        #region "私有方法"

        /// <summary>
        /// 从当前用户用户Cookies获取Uid
        /// </summary>
        private void GetUserUid()
        {
            // A missing cookie or a missing uid value both give an empty uid, which ChkIsPost
            // treats as not logged in.
            if ((HttpContext.Current.Request.Cookies["ZenvetoUser"] == null) || (HttpContext.Current.Request.Cookies["ZenvetoUser"].Values["uid"] == null))
            {
                uid = string.Empty;
            }
            else
            {
                // The value is URL-decoded as GB2312 and single quotes are removed.
                uid = HttpUtility.UrlDecode(HttpContext.Current.Request.Cookies["ZenvetoUser"].Values["uid"], System.Text.Encoding.GetEncoding("GB2312")).Replace("'", string.Empty);
            }
            if (uid.Length > 30)
            {
                // For example, a 35-character value keeps only its first 30 characters.
                uid = uid.Substring(0, 30);
            } 
            isgetuid = true;

        }


        /// <summary>
        /// 替代用户设置的UId
        /// </summary>
        /// <param name="_uid">URL解析过的UID内容</param>
        public void GetUserUid(string _uid)
        {
            if (_uid == null)
            {
                uid = string.Empty;
            }
            else
            {
                // Unlike the cookie path, this value is not decoded or truncated.
                uid = _uid.Replace("'", string.Empty);
            }

            isgetuid = true;

        }






        /// <summary>
        /// 判断当前用户是否在登陆状态
        /// </summary>
        /// <returns></returns>
        public bool ChkIsPost()
        {
            string localUid = Uid;

            if (localUid.Length == 0) { return false; }

            string pwd = string.Empty;

            // The password cookie value is compared as stored, without URL decoding.
            if (HttpContext.Current.Request.Cookies["ZenvetoUser"] == null || HttpContext.Current.Request.Cookies["ZenvetoUser"].Values["pwd"] == null) { return false; }
            pwd = HttpContext.Current.Request.Cookies["ZenvetoUser"].Values["pwd"];
            if (pwd.Length == 0) { return false; }

            string sql = "select top 1 U_Pwd from T_U_IndividualMembers where U_Key=@key";

            // Parameters are cleared before and after so that @key does not leak into other
            // queries on the shared Cmd.
            Cmd.Parameters.Clear();
            Cmd.Parameters.AddWithValue("@key", localUid);
            string dbPwd = GetScalar(sql);
            Cmd.Parameters.Clear();

            // Equals is ordinal and case-sensitive; with no matching row dbPwd is empty, and since
            // pwd is non-empty the check fails.
            if (pwd.Equals(dbPwd))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion  "私有方法"
    }
}
