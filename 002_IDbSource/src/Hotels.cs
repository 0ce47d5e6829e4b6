/*
 * Points the shared Helper database access at the connection string named HNewSql, or at a string
 * passed in.
 */
using System.Configuration;

namespace IDbSource
{
    /// <summary>
    /// 当前类用于访问酒店后台数据库
    /// </summary>
    public class Hotels:Helper
    {
        public Hotels()
        {
            // Without this entry ConnString stays empty, so each query sets Error and returns its
            // failure value.
            if (ConfigurationManager.ConnectionStrings["HNewSql"] != null)
                this.ConnString =  ConfigurationManager.ConnectionStrings["HNewSql"].ConnectionString;
            
        }

        public Hotels(string str)
        {
            this.ConnString = str;
        }
    }
}
