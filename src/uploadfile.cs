/*
 * Receives a multipart file post, saves the file under a new Guid name, and records progress in
 * ContextManager while the body streams in. It parses the preloaded part of the body for the field
 * name, the original file name and the start of the file data. It then either cuts the data at the
 * closing boundary or, when more body is pending, keeps reading in 1 KB chunks. The field name is
 * the control name, and its cached limit and folder decide whether the file is marked oversize,
 * refused for a server-run extension, or written.
 */
using System;
using System.Data;
using System.Web;
using System.IO;

namespace LTAjaxUpFile.hc
{
	public class UpFile:IHttpHandler
	{
		//服务器会执行的扩展名，不保存
		private static readonly string[] ServerExtensions = {"aspx","asmx","ashx","asp","cshtml","vbhtml","svc","rem","soap"};

		/// <summary>
		/// Returns where searchstr starts in sourcestr, trying only positions that hold a carriage
		/// return and rewinding after a partial match; for 'ab' followed by CR LF CR LF and then
		/// 'X', searching for CR LF CR LF returns 2, and no match returns 0.
		/// </summary>
		private int m_FindBoundaryIndex(byte[] sourcestr,byte[] searchstr)
		{ 
			int flagIndex = 0;

			int index = 0;

			bool ok = false;

			while (flagIndex < sourcestr.Length - searchstr.Length)
			{
				index = 0;
				if (sourcestr[flagIndex]  == '\r')
				{
					while (true)
					{
						if (sourcestr[flagIndex] != searchstr[index])
							{
							ok = false;
							flagIndex -= index;
							break;
						}
						flagIndex ++;
						index ++;
						ok = true;

						if (index >= searchstr.Length)
							break;
					}
				}
				if (ok)
				{
					return flagIndex - searchstr.Length;
				}

				flagIndex ++;
			}

			return 0;
		}



		public void ProcessRequest(HttpContext context) 
		{

			ContextManager cm = ContextManager.GetInstance();

			HttpWorkerRequest workrequest = (HttpWorkerRequest)((IServiceProvider) context).GetService( typeof (HttpWorkerRequest)); // 这个request包含stream


			byte[] data = workrequest.GetPreloadedEntityBody();

			string userpath = context.Request.QueryString["userpath"];

			if(!Directory.Exists(context.Server.MapPath(userpath)))
			{
				Directory.CreateDirectory(context.Server.MapPath(userpath));
			}

			// The limit check uses this whole Content-Length, headers and boundaries included.
			int filetotalbytes = int.Parse(workrequest.GetKnownRequestHeader(HttpWorkerRequest.HeaderContentLength));


			string SearchFileStr = "\r\n\r\n";
			string BorderStr = "\r\n--" + context.Request.ContentType.Split(new string[] {"boundary="},StringSplitOptions.None)[1];

			byte[] SearchFileK = System.Text.Encoding.ASCII.GetBytes(SearchFileStr);

			byte[] BorderK = System.Text.Encoding.ASCII.GetBytes(BorderStr);

			bool lastbytesokflag = false;

			string receivestr = HttpContext.Current.Request.ContentEncoding.GetString(data);

			int fileStartIndex = receivestr.IndexOf(SearchFileStr) + SearchFileStr.Length; //for end

			string filename = "\\bfilename=.+\\.[a-z|A-Z]+";

			// For filename="C:\docs\a.txt" the match stops after txt, and the splits below leave
			// a.txt as oldfilename and txt as fileExt.
			filename = System.Text.RegularExpressions.Regex.Match(receivestr,filename).ToString();

			string descrip = "\\bname=.+;";
			descrip = System.Text.RegularExpressions.Regex.Match(receivestr,descrip).ToString();

			descrip = descrip.Split('=')[1];
			// For name="lt1230"; the split and trims leave lt1230, the control's name.
			descrip = descrip.Replace("\"","").Replace(";","").Trim();

			string fileExt = filename.Substring(filename.LastIndexOf(".")+1);
			string serverFileName = Guid.NewGuid().ToString() + "." + fileExt;

			fileStartIndex = m_FindBoundaryIndex(data,SearchFileK);

			int fileEndIndex;

			// A preloaded body that ends in -- and CR LF holds the closing boundary, so the file
			// ends there; otherwise everything preloaded is file data and the rest is read later.
			if (receivestr.Substring(receivestr.Length - 4) != "--\r\n")
			{

				fileEndIndex = data.Length;

				lastbytesokflag = true;

			}
			else
			{

				fileEndIndex = m_FindBoundaryIndex(data,BorderK);
			}
			


			UpFileContext newcontext = new UpFileContext();

			newcontext.fileLength = filetotalbytes ;

			newcontext.fileOffset = (fileEndIndex - (fileStartIndex+SearchFileK.Length));

			newcontext.filename = serverFileName;
			newcontext.oldfilename = filename.Split('\\','"')[filename.Split('\\','"').Length-1];

			// The key is the control name, an underscore and the original name; its prefix before
			// the underscore selects the cached limit and folder.
			newcontext.guidkey = descrip + "_" + newcontext.oldfilename;

			descrip = newcontext.guidkey;

			int fileMax = int.Parse(context.Cache[descrip.Split('_')[0] + CacheKeys.Cache_FileMax].ToString());
			userpath = context.Cache[descrip.Split('_')[0] + CacheKeys.Cache_Path].ToString();

			// Rejected uploads are still registered so that a status poll can report oversize or
			// cancel.
			if(fileMax < filetotalbytes)
			{

				newcontext.status = UpFileStatus.Oversize;
				cm.AddUploadFileSession(ref newcontext,context);

			}
			else if(Array.IndexOf(ServerExtensions,fileExt.ToLower()) >= 0)
			{
				newcontext.status = UpFileStatus.Cancel;
				cm.AddUploadFileSession(ref newcontext,context);
			}
			else
			{

				cm.AddUploadFileSession(ref newcontext,context);


				FileStream fileinputstream = new FileStream(context.Server.MapPath(userpath + "\\" + serverFileName),FileMode.Create,FileAccess.ReadWrite);

				// The data starts just after the blank line that ends the part headers.
				fileinputstream.Write(data,fileStartIndex+SearchFileK.Length,fileEndIndex - (fileStartIndex+SearchFileK.Length));




				// Streaming continues only when the closing boundary was absent from the preloaded
				// bytes and the body is not yet fully read.
				if (lastbytesokflag && !workrequest.IsEntireEntityBodyIsPreloaded())
				{
					int len = 0;

					byte[] buffer = new byte[1024];
                    
					while (true)
					{
						if (!workrequest.IsClientConnected())//检查客户端连接状态是否断开，如果断开客户端，则删除服务器上已传的垃圾
						{
							fileinputstream.Close();
							File.Delete(context.Server.MapPath(userpath + "\\" + serverFileName));

							cm = ContextManager.GetInstance();

							UpFileContext tempRContext = cm[newcontext.guidkey];

							cm.RemoveUploadFileSession(tempRContext.guidkey,context);

							return;

						}

						cm = ContextManager.GetInstance();

						len = workrequest.ReadEntityBody(buffer,buffer.Length);

						fileinputstream.Write(buffer,0,len);

						UpFileContext tempCContext = cm[descrip];

						// Each chunk raises fileOffset and recomputes the rate from this chunk's
						// size over the seconds since the previous chunk, then records the time.
						tempCContext.fileOffset += len;

						tempCContext.fluxps = tempCContext.AccountNetworkFlux(len);

						tempCContext.lastTimeRecv = Environment.TickCount;

						cm.ReplaceItem(tempCContext.guidkey,tempCContext,context);
						if (len <= 0)
							break;

					}
					fileinputstream.SetLength(fileinputstream.Length - (BorderK.Length + 4));//去掉结尾的 "\r\n--boundary--\r\n"
				}
				fileinputstream.Close();


				cm = ContextManager.GetInstance();

				UpFileContext tempContext = cm[descrip];

				tempContext.status = UpFileStatus.Finished;

				tempContext.fileServName = context.Server.MapPath(userpath + "\\" + serverFileName);

				cm.ReplaceItem(tempContext.guidkey,tempContext,context);



				context.Response.Write("ok");
			}//else

		}
		public bool IsReusable 
		{
			get 
			{
				return true;
			}
		}
	}

}
