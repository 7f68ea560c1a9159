/*
 * Renders a file picker that posts to a hidden iframe, plus a status area and a nine-block
 * progress bar, and lets the page learn when an upload has finished. On first load it writes the
 * upload limit and target folder into the application cache under a generated control name. The
 * upload handler reads them back using that name, which becomes the file field's name. When the
 * page is requested with CallBack set to an upload key, the control instead raises
 * _UploadOkEventHandler with the saved path and original name, drops the tracked upload and
 * answers ok.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LTAjaxUpFile;


namespace LTAjaxUpFile.Uploadfile
{
	public class ltuploadfilecontrol:Panel
	{
		/// <summary>
		/// 当文件被上传完毕以后触发的事件
		/// </summary>
		public delegate void GetFilePath(string servpath,string localname);

		public event GetFilePath _UploadOkEventHandler;

		#region 属性定义

		private string uploadbuttonCSSClass = "upfilebuttonstyle";


		/// <summary>
		/// These style settings are static, so changing one affects every control in the
		/// application.
		/// </summary>
		public static string FeedbackDivCSS = "uploadStatuStyle";

		public static string ProcessBarBlockColor = "blue";

		public static string ProcessBarBorderStyle = "BORDER-RIGHT: black 1px solid; PADDING-RIGHT: 1px; BORDER-TOP: black 1px solid; PADDING-LEFT: 1px; VISIBILITY: hidden; PADDING-BOTTOM: 1px; BORDER-LEFT: black 1px solid; WIDTH: 200px; PADDING-TOP: 1px; BORDER-BOTTOM: black 1px solid";



		/// <summary>
		/// 上传按钮的样式
		/// </summary>
		public string FileBoxCSSClass
		{
			get
			{
				return uploadbuttonCSSClass;
			}
			set
			{
				this.uploadbuttonCSSClass = value;
			}
		}

		private string _serverPath;
		
		public  string FilePath
		{
			get
			{
				return _serverPath;
			}
			set
			{
				this._serverPath = value;
			}

		}

		/// <summary>
		/// The upload handler compares this against the whole request's Content-Length, not just
		/// the file's size.
		/// </summary>
		public long _fileMax = 2000000;

		public long FileMax
		{
			get
			{
				
				return _fileMax ;
			}
			set
			{
				_fileMax = value;
			}

		}

		public string Encode
		{
			get
			{
				return keyword_Encode;
			}

			set
			{
				keyword_Encode = value;
			}
		}
		private string keyword_Encode = "utf-8";

		#endregion 属性定义
		private string upjsbuider = "";
		/// <summary>
		/// Static and incremented on every render, so names stay distinct across all controls in
		/// the process.
		/// </summary>
		private static int  FileBoxItems = 0;

		private void Createhtml()
		{
			int boxIndex = FileBoxItems++;
			// For example, TickCount 12345678 and index 0 give lt123456780; the name contains no
			// underscore, which the handler relies on when it splits the upload key.
			string uploadfilecontrolsname = "lt" + Environment.TickCount + boxIndex.ToString();

			// Both values must be cached before the form is posted, because the upload handler
			// reads them back using this name plus the CacheKeys suffixes.
			this.Context.Cache[uploadfilecontrolsname + CacheKeys.Cache_FileMax] = FileMax;
			this.Context.Cache[uploadfilecontrolsname + CacheKeys.Cache_Path] = _serverPath;

			string pagepath = HttpContext.Current.Request.FilePath;
			string[] splitstr = pagepath.Split('/');
			upjsbuider ="";

			upjsbuider += "<LINK href=\"QueryLoadStatu.aspx?js=uploadcontrolStyles.css\" type=\"text/css\" rel=\"stylesheet\">";
			
			// Here upfilecontrolsname holds the last segment of the page path, for example
			// Default.aspx for /app/Default.aspx, not the generated control name.
			upjsbuider += string.Format("<script>var updataokStr = \"文件上传完毕!\";var updataingStr = \"正在传输:\";var upfilecontrolsname =\"{0}\"; var upfileunsuccessful = \"文件上传完毕!\";var userHelpMess = \"上传失败!\"; var OverSizeMess = \"文件尺寸过大,无法上传!\";</script>",splitstr[splitstr.Length-1]);
			
			upjsbuider += "<script language=\"javascript\" src=\"QueryLoadStatu.aspx?js=uploadfile.js&encode=" + this.Encode + "\" type=\"text/javascript\"></script>";
			upjsbuider += ("<script>ltupfileCollection[ltupfileCollection.length] = \"" + uploadfilecontrolsname + "\";</script>");
			
			// The form targets this hidden iframe so the page stays in place while the post runs.
			upjsbuider += string.Format(@"<table style=""WIDTH: 0px; HEIGHT: 0px""><tr><td><iframe style=""display:none; WIDTH: 0px; HEIGHT: 0px"" name=""upload_iframe_{0}"" ></iframe>", uploadfilecontrolsname);
			
			upjsbuider += string.Format("<form name=\"upfile_form_{0}\" id =\"upfile_form_{1}\" action=\"uploadfile.aspx?userpath=", uploadfilecontrolsname,uploadfilecontrolsname) + FilePath + "\" ";

			upjsbuider += string.Format(@" method=""post"" target=""upload_iframe_{0}"" encType=""multipart/form-data""><input class=""{1}"" id=""{2}"" type=""file""  name=""{3}"">    <input class=""upfilebuttonstyle"" id=""uploadbutton_{4}"" type=""button"" onclick=""jsupfile('{5}')"" value=""上传"" name=""uploadbutton_{6}"" ></form>", uploadfilecontrolsname, FileBoxCSSClass,uploadfilecontrolsname,uploadfilecontrolsname,uploadfilecontrolsname,uploadfilecontrolsname,uploadfilecontrolsname);
			
			upjsbuider += string.Format("</td></tr><tr><td><div id=\"result_{0}\" name=\"result_{1}\" ></div></td></tr>", uploadfilecontrolsname,uploadfilecontrolsname);
				
			upjsbuider += string.Format("<script>var bar_color = \"{0}\";var uploadStatuStyle =\"{1}\";</script>",ProcessBarBlockColor,FeedbackDivCSS);
			
			upjsbuider += string.Format("<tr><td><div id=\"progressBar\" style=\"{0}\"><span id=\"block1\">&nbsp;&nbsp;&nbsp;</span><span id=\"block2\">&nbsp;&nbsp;&nbsp;</span><span id=\"block3\">&nbsp;&nbsp;&nbsp;</span><span id=\"block4\">&nbsp;&nbsp;&nbsp;</span><span id=\"block5\">&nbsp;&nbsp;&nbsp;</span><span id=\"block6\">&nbsp;&nbsp;&nbsp;</span><span id=\"block7\">&nbsp;&nbsp;&nbsp;</span><span id=\"block8\">&nbsp;&nbsp;&nbsp;</span><span id=\"block9\">&nbsp;&nbsp;&nbsp;</span></div></td></tr></table>",ProcessBarBorderStyle);

		}

		protected override void OnUnload(EventArgs e)
		{
		}

		#region 服务器端代码



		/// <summary>
		/// 激活上传完毕的事件
		/// </summary>
		public void FireUploadOk(string serevpath,string oldfilename)
		{
			if(this._UploadOkEventHandler!=null)
			{
				this._UploadOkEventHandler(serevpath,oldfilename);
			}
		}

	

		public void RenderHtml()
		{
		}

		


		public static void RenderProcessBar()
		{
		}


		#endregion



		override protected void OnInit(EventArgs e)
		{
		
			base.OnInit(e);
		}


		protected override void OnLoad(EventArgs e)
		{ 
			base.OnLoad(e);
			if(!Page.IsPostBack)
			{
				if(HttpContext.Current.Request.QueryString["CallBack"] != null)
				{
					ContextManager cm = ContextManager.GetInstance();

					UpFileContext c = cm[HttpContext.Current.Request.QueryString["CallBack"]];
				
					try
					{
						// c is read inside the try, so an unknown CallBack key skips the event
						// instead of failing the request; the session removal still runs.
						FireUploadOk(c.fileServName,c.oldfilename);
					}
					catch
					{
					}
					cm.RemoveUploadFileSession(HttpContext.Current.Request.QueryString["CallBack"],HttpContext.Current);
					HttpContext.Current.Response.Write("ok");
				}
				else
				{  
					
					// Markup is built only on a first, non-postback load without CallBack.
					this.Createhtml();

					Literal b = new Literal();

					b.Text = upjsbuider;

						this.Controls.Add(b);
				}
			}
		}
	}
}

namespace LTAjaxUpFile
{
	internal class CacheKeys
	{

		public CacheKeys()
		{
		}
		/// <summary>
		/// Suffixes appended to a control name to form its cache keys.
		/// </summary>
		public static string Cache_Path = "_lt8234Path";
		public static string Cache_FileMax = "_lt6546FileMax";
	}
}
