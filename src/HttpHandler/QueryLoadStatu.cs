/*
 * Answers progress polls from the upload page's script with a small XML report, and serves the
 * script and stylesheet embedded in the Uploadfile assembly. A poll passes mode as text with a '|'
 * separator, and its second part is the upload key. The handler looks that key up in the shared
 * ContextManager, which the upload handler fills while bytes arrive, and reports the context's
 * status, byte counts and rate. A local request with Reset clears every tracked upload.
 */
using System;
using System.Web;
using System.IO;
using System.Reflection;
using System.Security;

namespace LTAjaxUpFile.Uploadfile
{
	public class QueryLoadStatu:IHttpHandler
	{


		public void ProcessRequest(HttpContext context) 
		{

			AnswerQuery(context);

		}

		/// <summary>
		/// Keeps no per-request fields, so one instance can serve every request.
		/// </summary>
		public bool IsReusable 
		{
			get 
			{
				return true;
			}
		}

		public void ResponseLoadStatu()
		{
		}

		string GetResult(UpFileContext contextinstance)
		{

			return "(font color='red')"+ m_bytesTostr(contextinstance.fileOffset) +"(/font)/" + m_bytesTostr(contextinstance.fileLength);

		}

		private void AnswerQuery(HttpContext c)
		{


			// The three query options mode, Reset and js are checked independently, so one request
			// can trigger more than one of them.
			if(c.Request.QueryString["mode"] != null)
			{

				// For example mode=x|lt1230_a.txt gives query[1] lt1230_a.txt; the lookup matches
				// only its part before the first underscore.
				string[] query = c.Request.QueryString["mode"].Split('|');

				ContextManager contextmanager = ContextManager.GetInstance();

				UpFileContext contextinstance = contextmanager[query[1]];

				string finish = "0";

				if (contextinstance != null)
				{
					// Progress is reported in tenths: 512 of 2048 bytes gives 0.25 × 10 = 2.5,
					// truncated to 2.
					finish = ((int)(contextinstance.fileOffset*1.0f / contextinstance.fileLength*10)).ToString();
				}

				// No context yet means the post has not been registered, so a placeholder report
				// with zero bytes is sent.
				if(contextinstance == null)
				{
					c.Response.AddHeader("Cache-Control","no-cache");//是CLIENT不进行HTML缓冲
					c.Response.ContentType = "text/xml";
					c.Response.Write("<?xml version=\"1.0\" encoding=\"gb2312\" ?>");
					c.Response.Write("<result>");
					c.Response.Write(string.Format("<finish>{0}</finish>","0"));
					c.Response.Write(string.Format("<filename>{0}</filename>","初始化"));
					c.Response.Write(string.Format("<filelen>{0}</filelen>","0 KB"));
					c.Response.Write(string.Format("<filePostBytes>{0}</filePostBytes>","0 KB"));
					c.Response.Write(string.Format("<oldfilename>{0}</oldfilename>","正在连接..."));
					c.Response.Write(string.Format("<ProgressPercent>{0}</ProgressPercent>",finish));
					c.Response.Write(string.Format("<NetworkFlux>{0}</NetworkFlux>","0 KB/秒"));
					c.Response.Write(string.Format("<uploadGuid>{0}</uploadGuid>",query[1]));
					c.Response.Write("</result>");
				}
				else if(contextinstance.status == UpFileStatus.Finished)
				{
					c.Response.AddHeader("Cache-Control","no-cache");//是CLIENT不进行HTML缓冲
					c.Response.ContentType = "text/xml";
					c.Response.Write("<?xml version=\"1.0\" encoding=\"gb2312\" ?>");
					c.Response.Write("<result>");
					c.Response.Write(string.Format("<finish>{0}</finish>","1"));
					c.Response.Write(string.Format("<filename>{0}</filename>",contextinstance.filename));
					c.Response.Write(string.Format("<filelen>{0}</filelen>",m_bytesTostr(contextinstance.fileLength)));
					c.Response.Write(string.Format("<filePostBytes>{0}</filePostBytes>",m_bytesTostr(contextinstance.fileOffset)));
					c.Response.Write(string.Format("<fileguid>{0}</fileguid>",contextinstance.guid.ToString()));
					// Client-supplied names pass through SecurityElement.Escape before going into
					// the XML.
					c.Response.Write(string.Format("<oldfilename>{0}</oldfilename>",SecurityElement.Escape(contextinstance.oldfilename)));
					c.Response.Write(string.Format("<ProgressPercent>{0}</ProgressPercent>",finish));
					c.Response.Write(string.Format("<NetworkFlux>{0}</NetworkFlux>",contextinstance.fluxps));
					c.Response.Write(string.Format("<uploadGuid>{0}</uploadGuid>",SecurityElement.Escape(contextinstance.guidkey)));
					c.Response.Write("</result>");
				}
				else if(contextinstance.status == UpFileStatus.UpLoading)
				{
					c.Response.AddHeader("Cache-Control","no-cache");//是CLIENT不进行HTML缓冲
					c.Response.ContentType = "text/xml";
					c.Response.Write("<?xml version=\"1.0\" encoding=\"gb2312\" ?>");
					c.Response.Write("<result>");
					c.Response.Write(string.Format("<finish>{0}</finish>","0"));
					c.Response.Write(string.Format("<filename>{0}</filename>",contextinstance.filename));
					c.Response.Write(string.Format("<filelen>{0}</filelen>",m_bytesTostr(contextinstance.fileLength)));
					c.Response.Write(string.Format("<filePostBytes>{0}</filePostBytes>",m_bytesTostr(contextinstance.fileOffset)));
					c.Response.Write(string.Format("<oldfilename>{0}</oldfilename>",SecurityElement.Escape(contextinstance.oldfilename)));
					c.Response.Write(string.Format("<ProgressPercent>{0}</ProgressPercent>",finish));
					c.Response.Write(string.Format("<NetworkFlux>{0}</NetworkFlux>",contextinstance.fluxps));
					c.Response.Write(string.Format("<uploadGuid>{0}</uploadGuid>",SecurityElement.Escape(contextinstance.guidkey)));

					c.Response.Write("</result>");
				}
				else if(contextinstance.status == UpFileStatus.Cancel)
				{
					c.Response.AddHeader("Cache-Control","no-cache");//是CLIENT不进行HTML缓冲
					c.Response.ContentType = "text/xml";
					c.Response.Write("<?xml version=\"1.0\" encoding=\"gb2312\" ?>");
					c.Response.Write("<result>");
					c.Response.Write(string.Format("<finish>{0}</finish>","2"));
					c.Response.Write(string.Format("<filename>{0}</filename>",contextinstance.filename));
					c.Response.Write(string.Format("<filelen>{0}</filelen>",m_bytesTostr(contextinstance.fileLength)));
					c.Response.Write(string.Format("<filePostBytes>{0}</filePostBytes>",m_bytesTostr(contextinstance.fileOffset)));
					c.Response.Write(string.Format("<oldfilename>{0}</oldfilename>",SecurityElement.Escape(contextinstance.oldfilename)));
					c.Response.Write(string.Format("<ProgressPercent>{0}</ProgressPercent>",finish));
					c.Response.Write(string.Format("<NetworkFlux>{0}</NetworkFlux>",contextinstance.fluxps));
					c.Response.Write(string.Format("<uploadGuid>{0}</uploadGuid>","notdefind1"));

					c.Response.Write("</result>");
				}
				else if(contextinstance.status == UpFileStatus.Oversize)
				{
					c.Response.AddHeader("Cache-Control","no-cache");//是CLIENT不进行HTML缓冲
					c.Response.ContentType = "text/xml";
					c.Response.Write("<?xml version=\"1.0\" encoding=\"gb2312\" ?>");
					c.Response.Write("<result>");
					c.Response.Write(string.Format("<finish>{0}</finish>","3"));
					c.Response.Write(string.Format("<filename>{0}</filename>",contextinstance.filename));
					c.Response.Write(string.Format("<filelen>{0}</filelen>",m_bytesTostr(contextinstance.fileLength)));
					// An oversize file is never saved, so its sent bytes and percentage are
					// reported as zero.
					c.Response.Write(string.Format("<filePostBytes>{0}</filePostBytes>","0"));
					c.Response.Write(string.Format("<fileguid>{0}</fileguid>",contextinstance.guid.ToString()));
					c.Response.Write(string.Format("<oldfilename>{0}</oldfilename>",SecurityElement.Escape(contextinstance.oldfilename)));
					c.Response.Write(string.Format("<ProgressPercent>{0}</ProgressPercent>","0"));
					c.Response.Write(string.Format("<NetworkFlux>{0}</NetworkFlux>","0"));
					c.Response.Write(string.Format("<uploadGuid>{0}</uploadGuid>",SecurityElement.Escape(contextinstance.guidkey)));

					c.Response.Write("</result>");
				}

			}
			// Reset runs only for requests from the local machine and empties both the key list
			// and the collection.
			if(c.Request.QueryString["Reset"] != null && c.Request.IsLocal)
			{

				ContextManager.GetInstance().DisposeCollection(c);
				c.Response.Write("Reset ok");
			}

			if(c.Request.QueryString["js"] != null)
			{


				System.IO.Stream s ;

				//return file bytes

				Assembly asm = Assembly.Load("Uploadfile");

				// Any js value other than uploadfile.js returns the stylesheet.
				if(c.Request.QueryString["js"] == "uploadfile.js")
				{
					s = asm.GetManifestResourceStream ("Uploadfile.uploadfile.js");
					c.Response.ContentType = "text/javascript";
					c.Response.Charset = "";
				}
				else
				{
					s = asm.GetManifestResourceStream ("Uploadfile.uploadcontrolStyles.css");
					c.Response.ContentType = "text/css";
				}
				// When encode is given, it overrides the response charset; the control passes its
				// Encode property here.
				if(c.Request.QueryString["encode"] != null)
				{
					c.Response.Charset = c.Request.QueryString["encode"];
				}

				int len = (int)s.Length;

				byte[] data = new byte [ len ] ; 

				s.Read ( data, 0, len );

				// ClearContent drops anything already buffered, such as a report written by a mode
				// branch in the same request, so only the resource bytes are sent.
				c.Response.ClearContent();

				c.Response.BinaryWrite(data);

			}
		}







		/// <summary>
		/// Formats a byte count with strict thresholds: 1572864 gives 1.50 MB, 2048 gives 2.00 KB,
		/// and exactly 1024 stays 1024 B.
		/// </summary>
		private string m_bytesTostr(int size)
		{

			if(size > 1048576)
			{
				return (size/1048576.0f).ToString("0.00 MB") ;
			}
			else if(size > 1024)
			{
				return (size/1024.0f).ToString("0.00 KB") ;
			}
			else
			{
				return size.ToString() + " B" ;
			}
		}



	}

}
