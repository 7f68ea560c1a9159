<%@ Page Language="C#" %>
<%@ Register Assembly="Uploadfile" Namespace="LTAjaxUpFile.Uploadfile" TagPrefix="lt" %>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        upload1._UploadOkEventHandler += delegate(string servpath, string localname)
        {
            Response.Write(Server.HtmlEncode(localname) + " saved as " + Server.HtmlEncode(servpath) + "<br>");
        };
    }
</script>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=gb2312">
    <title>LTAjaxUpFile example</title>
</head>
<body>
    <lt:ltuploadfilecontrol id="upload1" runat="server" FilePath="Upload" />
</body>
</html>
