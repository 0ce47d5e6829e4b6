/*
 * Wraps one SqlConnection, one SqlCommand and one SqlDataAdapter that every query on an instance
 * shares. The query methods open the connection through ConnOpen, run the command text, store any
 * exception message in Error instead of throwing, and close again; GetReader is the exception and
 * leaves the connection open for the caller. IsDbOpen mirrors the connection state, so ConnClose
 * must follow reading from GetReader. Displose releases everything, after which the instance
 * cannot run queries.
 */
using System;
using System.Data.SqlClient;
using System.Data;


namespace IDbSource
{
    /// <summary>
    /// 数据库访问
    /// </summary>
    public class Helper
    {

        #region 属性与构造函数

        /// <summary>
        /// 当前类是否在操作数据库中
        /// </summary>
        public bool IsDbOpen = false;


        /// <summary>
        /// 数据库链接字符串
        /// </summary>
        public string ConnString = string.Empty;

        /// <summary>
        /// 数据出错时内容
        /// </summary>
        public string Error = string.Empty;

        /// <summary>
        /// Conn receives ConnString only the first time ConnOpen sees it empty.
        /// </summary>
        protected SqlConnection Conn = new SqlConnection();
        protected SqlCommand Cmd = new SqlCommand();

        protected SqlDataAdapter Ada = new SqlDataAdapter();

        public Helper(string connStr)
        {
            ConnString = connStr;
            // Binding Cmd to Conn here lets every query reuse the same connection; derived classes
            // reach this through the parameterless constructor.
            Cmd.Connection = Conn;
        }

        public Helper()
        {
            Cmd.Connection = Conn;

        }
        #endregion 属性与构造函数

        #region 打开与关闭数据库链接

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        private void ConnOpen()
        {
            // If a GetReader call left the connection open, the next query reuses it rather than
            // opening again.
            if (IsDbOpen) { return; }

            // ConnString is copied only once, so changing it after that first copy does not change
            // the connection used.
            if (Conn.ConnectionString.Length == 0)
            {
                Conn.ConnectionString = ConnString;
            }

            // A missing connection string is reported through Error, and callers see IsDbOpen
            // false and return their failure value.
            if (Conn.ConnectionString.Length == 0)
            {
                IsDbOpen = false;
                Error = "数据库链接未设置。";
                return;
            }

            try
            {
                Conn.Open();
                IsDbOpen = true;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                IsDbOpen = false;
            }

        }



        /// <summary>
        /// 关闭当前对象中的数据库
        /// </summary>
        public void ConnClose()
        {
            // Close is skipped when IsDbOpen is false, even if Conn was opened some other way.
            if (IsDbOpen)
            {
                Conn.Close();
            }

            IsDbOpen = false;
        }


        /// <summary>
        /// 释放当前对象占用所有资源
        /// </summary>
        public void Displose()
        {
            ConnClose();

            // Conn becomes null here, so any later query call throws NullReferenceException rather
            // than setting Error.
            if (Conn != null) Conn.Dispose(); Conn = null;
            if (Cmd != null) Cmd.Dispose(); Cmd = null;
            if (Ada != null) Ada.Dispose(); Ada = null;

            ConnString = null;
            Error = null;

        }

        #endregion 打开与关闭数据库链接

        #region "对数据库操作"
        /// <summary>
        /// 执行非查询性的SQL内容
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int ExecuteSql(string sql)
        {
            ConnOpen();
            // Returns -1 when the connection cannot be opened, the same value used when execution
            // fails.
            if (!IsDbOpen) return -1;

            // Any parameters already in Cmd.Parameters are sent with this text too, which
            // ChkIsPost relies on.
            Cmd.CommandText = sql;

            int i = 0;

            try
            {
                i = Cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Error keeps the last message; a later successful call does not clear it.
                Error = ex.Message;
                i = -1;
            }

            ConnClose();

            return i;

        }
        /// <summary>
        /// 执行返回的第一行第一列内容
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetScalar(string sql)
        {
            ConnOpen();
            if (!IsDbOpen) return string.Empty;

            Cmd.CommandText = sql;

            string s = string.Empty;

            try
            {
                // A null or DBNull result becomes an empty string, indistinguishable from failure
                // except through Error.
                s = Convert.ToString(Cmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }

            ConnClose();

            return s;
        }
        /// <summary>
        /// 返回DataReader对象，必须自己处理结束后的对象关闭。
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public SqlDataReader GetReader(string sql)
        {
            ConnOpen();
            if (!IsDbOpen) return null;

            SqlDataReader sdata = null;

            Cmd.CommandText = sql;

            try
            {
                // The connection stays open with IsDbOpen true; the caller closes the reader and
                // then calls ConnClose.
                sdata = Cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                // On failure this returns null and still leaves the connection open.
                Error = ex.Message;
            }

            return sdata;

        }

        /// <summary>
        /// 返回DataSet数据集
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataSet GetDataSet(string sql)
        {
            ConnOpen();
            if (!IsDbOpen) return null;

            Cmd.CommandText = sql;
            DataSet ds = new DataSet();
            Ada.SelectCommand = Cmd;

            try
            {
                // Results land in a table named "tables"; if Fill fails, the DataSet is still
                // returned, not null.
                Ada.Fill(ds, "tables");
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }

            ConnClose();

            return ds;
        }
        #endregion


    }
}
