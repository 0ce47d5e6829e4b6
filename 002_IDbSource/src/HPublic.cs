/*
 * Points the shared Helper database access at the connection string named PublicSql, or at a
 * string passed in.
 */
using System.Configuration;

namespace IDbSource
{
    /// <summary>
    /// 当前类用于数据库公共数据处理
    /// </summary>
    public class HPublic : Helper
    {
        public HPublic()
        {
            // Without this entry ConnString stays empty, so each query sets Error and returns its
            // failure value.
            if (ConfigurationManager.ConnectionStrings["PublicSql"] != null)
                this.ConnString = ConfigurationManager.ConnectionStrings["PublicSql"].ConnectionString;
        }

        public HPublic(string str)
        {
            this.ConnString = str;
        }
    }
}
