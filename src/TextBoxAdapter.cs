using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.Adapters;
using System.Web.UI.WebControls;

namespace Evdanix.Genie
{
    /// <summary>
    /// Renders multi-line text boxes (set on every TextBox by Global.Application_BeginRequest) as .NET
    /// does. Mono's TextBox gives a multi-line AutoPostBack box the Enter key handler of a single-line
    /// one, so Enter posts back instead of starting a new line, and indents the text inside
    /// &lt;textarea&gt; with the page's tabs, which the browser posts back as part of the text.
    /// </summary>
    public class TextBoxAdapter : ControlAdapter
    {
        protected override void Render(HtmlTextWriter writer)
        {
            if (((TextBox)Control).TextMode != TextBoxMode.MultiLine)
            {
                base.Render(writer);
                return;
            }
            StringWriter text = new StringWriter();
            base.Render(new TextAreaWriter(text));
            writer.Write(text.ToString());
        }

        // Indents with nothing and leaves out the Enter key handler; the box still posts back on change.
        private class TextAreaWriter : HtmlTextWriter
        {
            public TextAreaWriter(TextWriter writer) : base(writer, String.Empty) { }

            protected override bool OnAttributeRender(string name, string value, HtmlTextWriterAttribute key)
            {
                return name != "onkeypress";
            }
        }
    }
}
