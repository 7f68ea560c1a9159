// Stand-in for Moxiecode.TinyMCE.Web.TextArea, the TinyMCE .NET control, which no registry serves:
// a plain multi-line text box, with no rich-text editor.
using System.Web.UI.WebControls;

namespace Moxiecode.TinyMCE.Web
{
    public class TextArea : TextBox
    {
        public TextArea()
        {
            TextMode = TextBoxMode.MultiLine;
        }
    }
}
