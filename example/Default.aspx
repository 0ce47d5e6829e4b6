<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="ICore" %>
<%@ Import Namespace="IDbSource" %>
<script runat="server">
    string message = string.Empty;

    void Page_Load(object sender, EventArgs e)
    {
        IUper uper = new IUper();
        if (Request.Files["file"] != null)
        {
            string path = uper.SaveAs(Request.Files["file"], 1, "jpg|gif");
            message = path.Length > 0 ? "上传成功：" + path : "上传失败：" + uper.UperMsg + uper.UperWebMsg;
        }
        else if (Request.Form["copy"] != null)
        {
            message = uper.WebSaveAs(Request.Form["copy"]) ? "复制成功：" + Request.Form["copy"] : "复制失败：" + uper.UperMsg;
        }
        else if (Request.Form["del"] != null)
        {
            message = "删除：" + uper.Delete(1, Request.Form["del"]);
        }
    }
</script>
<html>
<head><title>会员与图片</title></head>
<body>
<h3>会员</h3>
<%
    IUser user = new IUser();
    DataSet ds = user.GetDataSet("select U_Key from T_U_IndividualMembers order by U_Key");
    DataRowCollection rows = ds.Tables["tables"].Rows;
    IPageJumper pager = new IPageJumper();
    string jumper = pager.GetJumper(10, rows.Count);
    for (int i = (pager.PageNumber - 1) * 10; i < rows.Count && i < pager.PageNumber * 10; i++)
        Response.Write(IChecking.StrToHtml(rows[i]["U_Key"].ToString()) + "<br />");
%>
<%= jumper %>
<p>Uid: <%= IChecking.StrToHtml(user.Uid) %>, ChkIsPost: <%= user.ChkIsPost() %> <%= user.Error %></p>
<p><img src="Code.aspx" alt="验证码" /></p>
<p><%= message %></p>
<form method="post" enctype="multipart/form-data"><input type="file" name="file" /><input type="submit" value="上传" /></form>
<form method="post"><input name="copy" size="60" value="http://img.travelsite.example/hotel/" /><input type="submit" value="复制回本站" /></form>
<form method="post"><input name="del" size="40" /><input type="submit" value="删除" /></form>
</body>
</html>
