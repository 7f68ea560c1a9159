/*
 * Keeps upload contexts in a locked ArrayList and finds, replaces and removes them by the part of
 * the key before the first underscore, so all files posted from one control share one slot.
 */
using System;
using System.Collections;
using LTAjaxUpFile;
using LTAjaxUpFile.Uploadfile.ILtCollection;

namespace LTAjaxUpFile.Collection
{
	/// <summary>
	/// 有lt的Collection
	/// </summary>
	public class LtCollection:ILtCollection
	{
		private ArrayList table = new ArrayList();

		/// <summary>
		/// Add first drops any entry whose key prefix matches, then appends, so each prefix holds
		/// at most one context; the key argument is used only for that match.
		/// </summary>
		public void Add(string key,object obj)
		{
			lock(this.table)
			{
				this.Remove(key);
				this.table.Add(obj);
			}
		}

		private string CreateKey()
		{
			string returnkey = "lt_" + Environment.TickCount.ToString();
			return returnkey;
		}
		public  object this[string index]
		{
			get
			{
				UpFileContext t = null;
				lock(this.table)
				{
					for(int i = 0; i < this.table.Count;i++)
					{
						t = this.table[i] as UpFileContext;
						if(t.guidkey.Split('_')[0] == index.Split('_')[0])
						{
							return t;
						}
					}
				}
				return null;
			}
			// Unlike the getter, the setter replaces only an entry whose full guidkey equals
			// index.
			set
			{
				UpFileContext t = null;
				lock(this.table)
				{
					for(int i = 0; i < this.table.Count;i++)
					{
						t = this.table[i] as UpFileContext;
						if(t.guidkey == index)
							this.table[i] = value;
					}
				}
			}
		}


		public object GetItem(string index)
		{
			return this[index];
		}


		public void Remove(string guid)
		{
			UpFileContext tt = null;
			lock(this.table)
			{
				for (int i = 0; i < table.Count; i++)
				{
					tt = this.table[i] as UpFileContext;
					if (tt.guidkey.Split('_')[0] == guid.Split('_')[0])
					{
						this.table.Remove(tt);
					}
				}
			}
		}

		public void DiposeObjTable()
		{

			lock(this.table)
			{
				this.table.Clear();
			}

		}
	}




}
