using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // The editor web application's pages, through its site.
    public class EditorTests : IClassFixture<EditorSite>
    {
        private readonly EditorSite site;

        public EditorTests(EditorSite site)
        {
            this.site = site;
        }

        [Fact]
        public void PageShowsEditorAndImageUpload()
        {
            string page = site.Get("Default.aspx");
            int form1 = page.IndexOf("id=\"form1\"");
            int elm1 = page.IndexOf("<textarea cols=\"80\" rows=\"15\" name=\"elm1\" id=\"elm1\">");
            // IndexOf gives -1 for a missing piece, so this fails unless the editor textarea
            // exists and lies after form1's tag and before the first closing form tag.
            Assert.True(form1 > 0 && form1 < elm1 && elm1 < page.IndexOf("</form>"));
            Assert.Contains("<form action=\"UploadImage.aspx\" method=\"post\" enctype=\"multipart/form-data\" target=\"uploadFrame\">", page);
            Assert.Contains("function uploadImageResponse(s)", page);
        }

        [Fact]
        public void JpgIsSavedAndServedBack()
        {
            byte[] image = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            string answer = site.Upload("UploadImage.aspx", "image", "photo.jpg", image);
            // The key is a 36-character hex-and-hyphen GUID. If there is no match, the key is "",
            // and the download below fails.
            string key = Regex.Match(answer, @"status:0,message:'File\.aspx\?key=([0-9a-f-]{36})'").Groups[1].Value;
            var client = new WebClient();
            Assert.Equal(image, client.DownloadData(site.Url + "File.aspx?key=" + key));
            Assert.Equal("image/jpeg", client.ResponseHeaders["Content-Type"]);
        }

        [Fact]
        public void UploadWithoutJpgIsRefused()
        {
            // A post with no file part must give status 1. A file part whose name is not .jpg must
            // give status 2.
            Assert.Contains("status:1,", new WebClient().UploadString(site.Url + "UploadImage.aspx", "x=1"));
            Assert.Contains("status:2,", site.Upload("UploadImage.aspx", "image", "notes.txt", new byte[] { 1 }));
        }
    }
}
