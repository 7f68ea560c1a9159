/*
 * Carries one upload's state: its names, byte counts, transfer rate and status. The status handler
 * reads it and the upload handler updates it.
 */
using System;
using System.Web;


namespace LTAjaxUpFile
{
	public class UpFileContext
	{
		public string oldfilename;

		public string fileServName;

		public int fileLength = 0;


		public int fileOffset = 0;


		public string fluxps; 


		/// <summary>
		/// The hash of a fresh Guid also becomes the default filename, so the name can be negative.
		/// </summary>
		public int guid = Guid.NewGuid().GetHashCode();

		public string guidkey;
		
		public int lastTimeRecv = Environment.TickCount;

		/// <summary>
		/// 文件名，服务器保存的文件名要用这个
		/// </summary>
		public string filename = "";

		/// <summary>
		/// 上传状态 
		/// </summary>
		public  UpFileStatus status = UpFileStatus.UpLoading;



		public UpFileContext()
		{
			this.filename = guid.ToString();
			this.fluxps = "0 KB/秒";
			this.fileServName = "";
		}


		//计算网络流量
		public string AccountNetworkFlux(int readbyteSize)
		{
			try{				
				string StrNetWorkFlux = "";
				// Uses whole seconds since the last receive, at least 1: 1024 bytes after 2500 ms
				// gives a period of 2 and 512 B/秒.
				int Period = (Environment.TickCount - lastTimeRecv)/1000;
				Period  = Period > 0 ? Period : 1;
				int flux = readbyteSize/Period;
				if(flux > 1048576)
				{
					StrNetWorkFlux = (flux/1048576.0f).ToString("0.00 M/秒");
				}
				else if(flux > 1024)
				{
					StrNetWorkFlux = (flux/1024.0f).ToString("0.00 KB/秒");
				}
				else
				{
					StrNetWorkFlux =  flux.ToString() + " B/秒";
				}

				return StrNetWorkFlux;
			}
			catch(Exception ex)
			{
				return ex.Message;
			}
		}
			

		public void cheak()
		{
			// Marks the upload finished only when the offset exactly equals the length.
			if(this.fileOffset == this.fileLength)
			{
				this.status = UpFileStatus.Finished;
			}
		}

	}


}
