/*
 * Points the shared Helper database access at the connection string named HBesicSql, or at a
 * string passed in.
 */
using System.Configuration;

namespace IDbSource
{
    /// <summary>
    /// 当前类用于访问酒店基础数据库
    /// </summary>
    public class BHotels:Helper
    {
        public BHotels()
        {
            // Without this entry ConnString stays empty, so each query sets Error and returns its
            // failure value.
            if (ConfigurationManager.ConnectionStrings["HBesicSql"] != null)
                this.ConnString =  ConfigurationManager.ConnectionStrings["HBesicSql"].ConnectionString;
            
        }

        public BHotels(string str)
        {
            this.ConnString = str;
        }
    }
}
