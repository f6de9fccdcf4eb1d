using System.IO;
using System.Text;

namespace Biometric.External
{
    /// <summary>
    /// A StringWriter whose XML declaration says UTF-8, so the text sent as UTF-8 bytes matches it.
    /// </summary>
    public sealed class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
