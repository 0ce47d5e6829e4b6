/*
 * Exercises the IDbSource classes against the SqlServerStandIn fixture, whose stub answers through
 * SQLite, and against missing or refused connections. IUser reads its member from the cookie on
 * the HttpContext that WebTests.Request sets up.
 */
using System.Data;
using System.Web;
using IDbSource;
using Xunit;

public class HelperTests : IClassFixture<SqlServerStandIn>
{
    readonly string conn;

    public HelperTests(SqlServerStandIn server) { conn = server.ConnString; }

    [Fact]
    public void SqlAccess()
    {
        var db = new Hotels(conn);
        // The stub sends no row count for create, so -1 is the missing count and not a failure, as
        // the empty Error shows.
        Assert.Equal(-1, db.ExecuteSql("create table T_Hotel (H_Id int primary key, H_Name nvarchar(50), H_Price float)"));
        Assert.Equal(string.Empty, db.Error);
        Assert.Equal(3, db.ExecuteSql("insert into T_Hotel values (1, '东方饭店', 388.5), (2, 'Harbour Inn', 199), (3, 'Lake', null)"));
        Assert.Equal(1, db.ExecuteSql("update T_Hotel set H_Price = 420.5 where H_Id = 1"));
        Assert.Equal("3", db.GetScalar("select count(*) from T_Hotel"));
        // The stub rewrites select top 1 into LIMIT 1.
        Assert.Equal("Harbour Inn", db.GetScalar("select top 1 H_Name from T_Hotel where H_Id > 1 order by H_Id"));

        var reader = db.GetReader("select H_Id, H_Name from T_Hotel order by H_Id");
        // The reader keeps the connection open until ConnClose.
        Assert.True(db.IsDbOpen);
        int rows = 0;
        while (reader.Read()) rows++;
        reader.Close();
        db.ConnClose();
        Assert.Equal(3, rows);
        Assert.False(db.IsDbOpen);

        DataTable table = new BHotels(conn).GetDataSet("select H_Id, H_Name, H_Price from T_Hotel order by H_Id").Tables["tables"];
        Assert.Equal(new[] { "H_Id", "H_Name", "H_Price" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
        Assert.Equal(3, table.Rows.Count);
        Assert.Equal("东方饭店", table.Rows[0]["H_Name"]);
        // Types follow the stub's column rules. H_Price holds reals, so it arrives as double. H_Id
        // holds only integers, so it arrives as long (2L). The null price arrives as DBNull.
        Assert.Equal(420.5, table.Rows[0]["H_Price"]);
        Assert.Equal(2L, table.Rows[1]["H_Id"]);
        Assert.Equal(System.DBNull.Value, table.Rows[2]["H_Price"]);

        var bad = new HPublic(conn);
        Assert.Equal(-1, bad.ExecuteSql("update T_Nothing set a = 1"));
        Assert.Contains("no such table: T_Nothing", bad.Error);
        db.Displose();
    }

    [Fact]
    public void MemberCheck()
    {
        Assert.Equal(1, new UPublic(conn).ExecuteSql("insert into T_U_IndividualMembers (U_Key, U_Pwd) values ('张三', 'e10adc3949ba59ab')"));
        var request = WebTests.Request("").Request;
        // The uid is GB2312-encoded and has a quote in it. IUser reads the name back without the
        // quote.
        var cookie = new HttpCookie("ZenvetoUser", "uid=" + HttpUtility.UrlEncode("张'三", System.Text.Encoding.GetEncoding("GB2312")) + "&pwd=e10adc3949ba59ab");
        request.Cookies.Add(cookie);
        var user = new IUser(conn);
        Assert.Equal("张三", user.Uid);
        Assert.True(user.ChkIsPost());

        // Each new IUser rereads the current request, so editing the cookie changes the result.
        cookie.Values["pwd"] = "wrong";
        Assert.False(new IUser(conn).ChkIsPost());

        user = new IUser(conn);
        user.GetUserUid("李'四");
        Assert.Equal("李四", user.Uid);
        cookie.Values["uid"] = new string('a', 40);
        Assert.Equal(30, new IUser(conn).Uid.Length);

        request.Cookies.Remove("ZenvetoUser");
        Assert.Equal(string.Empty, new IUser(conn).Uid);
        Assert.False(new IUser(conn).ChkIsPost());
    }

    [Fact]
    public void NoConnectionString()
    {
        var db = new Helper();
        Assert.Equal(-1, db.ExecuteSql("select 1"));
        Assert.Equal("数据库链接未设置。", db.Error);
    }

    [Fact]
    public void ConnectionRefused()
    {
        // FreePort gives a port with nothing listening, so the connection is refused. Each call
        // then returns its empty value (empty string, null or -1) and sets Error.
        var db = new BHotels("Data Source=127.0.0.1," + SqlServerStandIn.FreePort() + ";Initial Catalog=hotel;User ID=sa;Password=x;Connect Timeout=3");
        Assert.Equal(string.Empty, db.GetScalar("select 1"));
        Assert.NotEqual(string.Empty, db.Error);
        Assert.False(db.IsDbOpen);
        Assert.Null(db.GetDataSet("select 1"));
        Assert.Equal(-1, db.ExecuteSql("select 1"));
        Assert.Null(db.GetReader("select 1"));
    }
}
