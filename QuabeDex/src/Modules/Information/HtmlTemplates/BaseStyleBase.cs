using System.Net;
using System.Text;

namespace QuabeDex.Modules.Information.HtmlTemplates
{
    /// <summary>
    /// Base of the HTML templates in this folder: Execute writes the page, WriteLiteral as it
    /// stands and Write encoded, and GenerateString runs it and gives the text.
    /// </summary>
    public abstract class BaseStyleBase
    {
        private StringBuilder _Output;

        public abstract void Execute();

        public string GenerateString()
        {
            _Output = new StringBuilder();
            Execute();
            return _Output.ToString();
        }

        protected void WriteLiteral(string text)
        {
            _Output.Append(text);
        }

        /// <summary>
        /// Writes a value the template computed, HTML-encoded; null writes nothing.
        /// </summary>
        protected void Write(object value)
        {
            _Output.Append(WebUtility.HtmlEncode(value?.ToString()));
        }
    }
}
