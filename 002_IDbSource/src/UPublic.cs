/*
 * Points the shared Helper database access at the connection string named CenterSql, or at a
 * string passed in.
 */
using System.Configuration;

namespace IDbSource
{
    /// <summary>
    /// 当前类用于数据库公共数据处理
    /// </summary>
    public class UPublic : Helper
    {
        public UPublic()
        {
            // Without this entry ConnString stays empty, so each query sets Error and returns its
            // failure value.
            if (ConfigurationManager.ConnectionStrings["CenterSql"] != null)
                this.ConnString = ConfigurationManager.ConnectionStrings["CenterSql"].ConnectionString;
        }

        public UPublic(string str)
        {
            this.ConnString = str;
        }
    }
}
