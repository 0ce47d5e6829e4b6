using IDbSource;
using Xunit;

public class HelperTests
{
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
        var db = new BHotels("Data Source=127.0.0.1,9;Initial Catalog=hotel;User ID=sa;Password=x;Connect Timeout=3");
        Assert.Equal(string.Empty, db.GetScalar("select 1"));
        Assert.NotEqual(string.Empty, db.Error);
        Assert.False(db.IsDbOpen);
        Assert.Null(db.GetDataSet("select 1"));
        Assert.Equal(-1, db.ExecuteSql("select 1"));
        Assert.Null(db.GetReader("select 1"));
    }
}
