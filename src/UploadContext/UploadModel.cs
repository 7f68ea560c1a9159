/*
 * Declares an empty model class that has only a default constructor.
 */
namespace LTAjaxUpFile
{
	public class UpLoadFileModel
	{
		public UpLoadFileModel()
		{
		}
	}
}
