namespace UploadFile
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Moxiecode.TinyMCE.Web.TextArea elm1;
    }
}
