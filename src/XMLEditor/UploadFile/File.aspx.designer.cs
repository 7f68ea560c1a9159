namespace UploadFile
{
    public partial class File
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
