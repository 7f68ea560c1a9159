/*
 * Holds one process-wide ContextManager that tracks every upload in progress. The upload handler
 * writes progress into it, the status handler reads it, and the page control uses it to fire
 * completion. Contexts live in an LtCollection keyed by their guidkey, and a synchronized list of
 * the same keys is kept beside it.
 */
using System;
using System.Web;
using System.IO;
using System.Collections;
using LTAjaxUpFile.Collection;

namespace LTAjaxUpFile
{
	public enum UploadFileOption {Statu,FileOffset,FileLen,FileName,FileOldName,FileLastTime,FileStream}

	public enum UpFileStatus {SeversideEorro = 0,Oversize = 1,UpLoading = 2, Finished = 3, Cancel = 4}

	public class ContextManager
	{
		private ArrayList ContextGuidArray = ArrayList.Synchronized(new ArrayList());

		private static ContextManager _contextmanager = new ContextManager();

		private LtCollection _MyCollection = new LtCollection();

		private ContextManager()
		{
		}


		public void AddUploadFileSession(ref UpFileContext context,HttpContext c)
		{
			this._MyCollection.Add(context.guidkey,context);
			ContextGuidArray.Add(context.guidkey);
		}

		public static ContextManager GetInstance()
		{
			return _contextmanager;
		}

		/// <summary>
		/// 弃用
		/// </summary>
		[Obsolete("已经废弃，请使用GetInstance()方法")]
		public static  ContextManager CreateContextManager(HttpContext context)
		{
			
			// The obsolete factory keeps its own instance in Application state, separate from the
			// static one that GetInstance returns.
			ContextManager cm = context.Application["lt.ContextManager"] as ContextManager;
			
			if(cm == null)
			{
				cm = new ContextManager();
				context.Application["lt.ContextManager"] = cm;
			}
				return cm;
			
		}

		public void DisposeCollection(HttpContext context)
		{

			ContextGuidArray.Clear();

			this._MyCollection.DiposeObjTable();
			
			// After clearing, the same instance is stored back into Application state under the
			// obsolete key.
			context.Application["lt.ContextManager"] = this;
		}

		public static void DisposeContextManager(HttpContext context)
		{

			context.Application["lt.ContextManager"] = null;
		}
		#region Obsolete
		[Obsolete("已经废弃，无需再使用")]
		private void ReplaceContextManager(HttpContext c)
		{
			c.Application["lt.ContextManager"] = this;
		}
		#endregion

		private string CreateKey()
		{
			string returnkey = "lt_" + Environment.TickCount.ToString();
			return returnkey;
		}

		public UpFileContext this[string key]
		{
			get
			{
				// Returns null when no entry shares the key's prefix before the first underscore.
				return (UpFileContext)this._MyCollection[key];
			}

		}


		public void RemoveUploadFileSession(string contextguid,HttpContext c)
		{
			
			this._MyCollection.Remove(contextguid);

			ContextGuidArray.Remove(contextguid);
		}

		/// <summary>
		/// 替换m_collection中的UpFileContext obj
		/// </summary>
		/// <param name="key"></param>
		/// <param name="obj"></param>
		/// <param name="c"></param>
		public void ReplaceItem(string key,object obj,HttpContext c)
		{
			// Replacement happens only when an entry's full guidkey equals key.
			this._MyCollection[key] = obj;
		}

		public void SetUploadFileOption(UploadFileOption option,string key,UpFileStatus statu,HttpContext c)
		{
			// Only the Statu option has an effect; all other options are ignored.
			if(option == UploadFileOption.Statu)
			{
				UpFileContext o = (UpFileContext)this._MyCollection.GetItem(key);
				o.status = statu;
			}
			
		}
	}
}
