<%@ Page Language="C#" AutoEventWireup="true" Inherits="UploadFile._Default" %>
<%@ Register Assembly="Moxiecode.TinyMCE" Namespace="Moxiecode.TinyMCE.Web" TagPrefix="tinymce" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title>Editor</title>
    <script type="text/javascript">
        // Called by UploadImage.aspx's answer in the hidden iframe.
        function uploadImageResponse(s) {
            var response = eval("(" + s + ")");
            if (response.status == 0) {
                document.getElementById("elm1").value += '<img src="' + response.message + '" />';
            } else {
                document.getElementById("uploadMessage").textContent = response.message;
            }
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <tinymce:TextArea id="elm1" runat="server" Rows="15" Columns="80" />
    </form>
    <form action="UploadImage.aspx" method="post" enctype="multipart/form-data" target="uploadFrame">
        <input type="file" name="image" />
        <input type="submit" value="上传图片" />
        <span id="uploadMessage"></span>
    </form>
    <iframe name="uploadFrame" style="display: none"></iframe>
</body>
</html>
