/*
 * Streams a stored JPEG back by Guid key, matching the ~/Files/{guid}.jpg names UploadImage
 * writes, and marks the response publicly cacheable.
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
    public partial class File : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            //使用key获取Guid
            Guid id = new Guid(Request.QueryString["key"]);

            // The key went through Guid parsing, so a missing or malformed value throws before
            // this point, and only Guid-formatted names reach the path.
            string fileName = Server.MapPath(string.Format("~/Files/{0}.jpg",id));

            Response.ContentType = "image/jpeg";

            Response.WriteFile(fileName, true);
            Response.AddFileDependency(fileName);
            Response.Cache.SetCacheability(HttpCacheability.Public);
            Response.Cache.SetAllowResponseInBrowserHistory(true);

        }
    }
}
