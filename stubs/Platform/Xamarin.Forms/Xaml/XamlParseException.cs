// Stand-in for Xamarin.Forms: XamlParseException, thrown by LoadFromXaml with the file, line and problem.
using System;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : this(message, null, xmlInfo, innerException)
        {
        }

        internal XamlParseException(string message, string file, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(Format(message, file, xmlInfo), innerException)
        {
            XmlInfo = xmlInfo;
        }

        public IXmlLineInfo XmlInfo { get; }

        private static string Format(string message, string file, IXmlLineInfo info)
        {
            var position = info != null && info.HasLineInfo() ? $"({info.LineNumber},{info.LinePosition})" : "";
            return file == null && position == "" ? message : $"{file}{position}: {message}";
        }
    }
}
