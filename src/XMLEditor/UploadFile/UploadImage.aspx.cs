/*
 * Saves one uploaded JPEG under ~/Files with a fresh Guid name and answers with a script calling
 * window.parent.uploadImageResponse with a status and message; on success the message is the
 * File.aspx viewing URL.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

namespace UploadFile
{
    public partial class UploadImage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            //Don't cache this page.
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            int status = 0;
            string message = "";
            string extension;
            Guid id;
            string saveFileName;

            //验证
            if (!(Request.Files.Count > 0))
            {
                status = 1;
                message = "请先选择要上传的文件";
                // Response.End inside this call stops the request, so no later step runs after a
                // failed check.
                RenderUploadScript(status, message);
            }

            extension = Path.GetExtension(Request.Files[0].FileName).ToLower();

            // The comparison uses the lowercased extension: "photo.JPG" becomes ".jpg" and passes,
            // while ".png" gives status 2.
            if (extension != ".jpg" && extension != ".jpeg")
            {
                status = 2;
                message = "抱歉，目前仅支持jpg格式的图片";
                RenderUploadScript(status, message);
            }

            id = Guid.NewGuid();

            // This Guid name follows the same pattern File.aspx rebuilds from its key, so the two
            // stay in step.
            saveFileName = Server.MapPath(string.Format("~/Files/{0}.jpg", id));

            Request.Files[0].SaveAs(saveFileName);

            RenderUploadScript(0, string.Format("File.aspx?key={0}", id));
        }

        // This method renders an HTML response that will be received by the calling page. 
        private void RenderUploadScript(int status, string mess)
        {
            string output = string.Format(
              "<script language='javascript'> window.parent.uploadImageResponse(\"{{ status:{0},message:'{1}'}}\"); </script>", status, mess);
            Response.Write(output);
            Response.End();
        }
    }
}
