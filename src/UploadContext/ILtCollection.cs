/*
 * Declares the add, lookup and remove operations that LtCollection implements.
 */
using System.Web;

namespace LTAjaxUpFile.Uploadfile.ILtCollection
{
	public interface ILtCollection
	{
		void Add(string key,object obj);
		object GetItem(string index);
		void Remove(string guid);
	}
}
