using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using LTAjaxUpFile;
using LTAjaxUpFile.Uploadfile;
using Xunit;

namespace Tests
{
    // The upload control and its handlers, through the example site.
    public class UploadControlTests : IClassFixture<ExampleSite>
    {
        private readonly ExampleSite site;

        public UploadControlTests(ExampleSite site)
        {
            this.site = site;
        }

        // Loads the page, which registers a new control, and returns the control's name.
        private string ControlName()
        {
            // A fresh name per test keeps one test's uploads out of another's progress on the
            // shared site.
            return Regex.Match(site.Get("Default.aspx"), @"jsupfile\('(lt\d+)'\)").Groups[1].Value;
        }

        private string Progress(string name)
        {
            // The query is "mode=1|" followed by the control name, so name must not be empty.
            return site.Get("QueryLoadStatu.aspx?mode=1|" + name);
        }

        private static string SavedName(string progress)
        {
            // Gives "" when there is no filename element.
            return Regex.Match(progress, "<filename>(.*)</filename>").Groups[1].Value;
        }

        [Fact]
        public void PageShowsUploadForm()
        {
            string page = site.Get("Default.aspx");
            // The two spaces before name are matched as the page writes them.
            string name = Regex.Match(page, @"type=""file""  name=""(lt\d+)""").Groups[1].Value;
            Assert.NotEqual("", name);
            Assert.Contains("onclick=\"jsupfile('" + name + "')\" value=\"上传\"", page);
            Assert.Contains("<div id=\"result_" + name + "\"", page);
            Assert.Contains("<div id=\"progressBar\"", page);
            // Script and stylesheet come from QueryLoadStatu.aspx through its js parameter.
            Assert.Contains("src=\"QueryLoadStatu.aspx?js=uploadfile.js&encode=utf-8\"", page);
            Assert.Contains("href=\"QueryLoadStatu.aspx?js=uploadcontrolStyles.css\"", page);
        }

        [Fact]
        public void ServesScriptAndStylesheet()
        {
            var client = new WebClient();
            Assert.Contains("function jsupfile(name)", client.DownloadString(site.Url + "QueryLoadStatu.aspx?js=uploadfile.js&encode=utf-8"));
            Assert.Equal("text/javascript; charset=utf-8", client.ResponseHeaders["Content-Type"]);
            Assert.Contains(".uploadStatuStyle", client.DownloadString(site.Url + "QueryLoadStatu.aspx?js=uploadcontrolStyles.css"));
            Assert.StartsWith("text/css", client.ResponseHeaders["Content-Type"]);
        }

        [Fact]
        public void UploadSavesFileAndReportsFinished()
        {
            string name = ControlName();
            // A line starting with "--" inside the file must not end the part. The saved bytes
            // must also exclude the CRLF before the closing boundary.
            byte[] content = Encoding.ASCII.GetBytes("line one\r\n-- line two\r\n");
            // The ampersand must come back escaped as &amp; in the progress XML.
            Assert.Equal("ok", site.Upload("uploadfile.aspx?userpath=Upload", name, "a&b.txt", content));
            string progress = Progress(name);
            Assert.Contains("<finish>1</finish>", progress);
            Assert.Contains("<oldfilename>a&amp;b.txt</oldfilename>", progress);
            // The saved name differs from the sent one, so it is read from the progress.
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(site.Folder, "Upload", SavedName(progress))));
        }

        [Fact]
        public void RefusedFileIsNotSavedAndNextOneIs()
        {
            string name = ControlName();
            // 2000001 bytes is one more than the default FileMax of 2000000.
            site.Upload("uploadfile.aspx?userpath=Upload", name, "big.bin", new byte[2000001]);
            string progress = Progress(name);
            Assert.Contains("<finish>3</finish>", progress);
            Assert.False(File.Exists(Path.Combine(site.Folder, "Upload", SavedName(progress))));
            // After the oversized file, the same control must still report a new refusal for an
            // .aspx name, then accept a small file.
            site.Upload("uploadfile.aspx?userpath=Upload", name, "page.aspx", Encoding.ASCII.GetBytes("<%= 6*7 %>"));
            progress = Progress(name);
            Assert.Contains("<finish>2</finish>", progress);
            Assert.False(File.Exists(Path.Combine(site.Folder, "Upload", SavedName(progress))));
            site.Upload("uploadfile.aspx?userpath=Upload", name, "small.txt", new byte[] { 1 });
            progress = Progress(name);
            Assert.Contains("<finish>1</finish>", progress);
            Assert.Contains("<oldfilename>small.txt</oldfilename>", progress);
        }

        [Fact]
        public void CallBackFiresUploadOkAndForgetsUpload()
        {
            string name = ControlName();
            site.Upload("uploadfile.aspx?userpath=Upload", name, "a.txt", new byte[] { 1 });
            string saved = SavedName(Progress(name));
            // The CallBack value is the control name, "_", then the original file name, the same
            // form as the keys below.
            string answer = site.Get("Default.aspx?CallBack=" + name + "_a.txt");
            Assert.Contains("a.txt saved as ", answer);
            Assert.Contains(saved + "<br>ok", answer);
            // The placeholder name again shows the upload record was removed by the callback.
            Assert.Contains("<oldfilename>正在连接...</oldfilename>", Progress(name));
        }

        [Fact]
        public void ResetForgetsUploads()
        {
            string name = ControlName();
            site.Upload("uploadfile.aspx?userpath=Upload", name, "a.txt", new byte[] { 1 });
            // Reset is site-wide, and the control returns to its initial progress.
            Assert.Equal("Reset ok", site.Get("QueryLoadStatu.aspx?Reset=1"));
            Assert.Contains("<finish>0</finish><filename>初始化</filename>", Progress(name));
        }
    }

    // Page code working on the uploads in process, as a page of the host site does.
    public class ContextManagerTests
    {
        private static string Progress(string name)
        {
            var output = new StringWriter();
            // Runs the handler in this process, so it reads the ContextManager filled by this
            // test, not the site's.
            var request = new HttpRequest("QueryLoadStatu.aspx", "http://localhost/QueryLoadStatu.aspx", "mode=1|" + name);
            new QueryLoadStatu().ProcessRequest(new HttpContext(request, new HttpResponse(output)));
            return output.ToString();
        }

        [Fact]
        public void StatusSetByPageCodeIsReported()
        {
            // 3000000 / 1048576 = 2.861, shown as 2.86 MB, and 1536 / 1024 = 1.5, shown as 1.50
            // KB.
            var upload = new UpFileContext { guidkey = "lt42_a.txt", fileLength = 3000000, fileOffset = 1536 };
            ContextManager cm = ContextManager.GetInstance();
            // Passed by ref, so the lines below use whatever context the call leaves in upload.
            cm.AddUploadFileSession(ref upload, null);
            string uploading = Progress("lt42");
            Assert.Contains("<finish>0</finish>", uploading);
            Assert.Contains("<filelen>2.86 MB</filelen><filePostBytes>1.50 KB</filePostBytes>", uploading);
            // A cancelled upload reports finish 2, the same code as the refused .aspx file.
            cm.SetUploadFileOption(UploadFileOption.Statu, upload.guidkey, UpFileStatus.Cancel, null);
            Assert.Contains("<finish>2</finish>", Progress("lt42"));
        }

        [Fact]
        public void UploadsAndPollsAtOnceFindTheirOwn()
        {
            ContextManager cm = ContextManager.GetInstance();
            // 20000 distinct keys added, looked up and removed at once. Each lookup must return
            // its own context while others are written.
            Parallel.For(0, 20000, i =>
            {
                var upload = new UpFileContext { guidkey = "ltp" + i + "_a.txt" };
                cm.AddUploadFileSession(ref upload, null);
                Assert.Same(upload, cm[upload.guidkey]);
                cm.RemoveUploadFileSession(upload.guidkey, null);
            });
        }

        [Fact]
        public void EachUploadAndControlHasItsOwn()
        {
            var ids = new HashSet<int>();
            for (int i = 0; i < 100; i++)
            {
                // Every new context must get a different guid.
                Assert.True(ids.Add(new UpFileContext().guid));
            }
            // Setting these on one control must leave the defaults of later controls unchanged.
            new ltuploadfilecontrol { FileMax = 10, Encode = "gb2312" };
            Assert.Equal(2000000, new ltuploadfilecontrol().FileMax);
            Assert.Equal("utf-8", new ltuploadfilecontrol().Encode);
        }
    }
}
