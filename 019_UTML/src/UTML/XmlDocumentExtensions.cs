using AlvoVel;
using System.Text;
using UnityEngine;
using System.Xml;

namespace UTML
{
    public static class XmlDocumentExtensions
    {
        public const string PREFIX = "data";
        public const string NS = "urn:data";

        public static void WriteAttributeData(this XmlWriter writer, StringBuilder builder, string name, object value)
        {
            writer.WriteAttributeString(PREFIX, name, NS, ValueConvert.ConvertCast<string>(value));
        }

        public static void WriteAttributeData(this XmlWriter writer, string name, string value)
        {
            writer.WriteAttributeString(PREFIX, name, NS, value);
        }

        public static void WriteAttributeData(this XmlWriter writer, string name, bool value)
        {
            writer.WriteAttributeString(PREFIX, name, NS, value ? "True" : "False");
        }

        public static void WriteAttributeData(this XmlWriter writer, string name, int value)
        {
            writer.WriteAttributeString(PREFIX, name, NS, value.ToString());
        }

        public static void WriteAttributeData(this XmlWriter writer, string name, float value)
        {
            writer.WriteAttributeString(PREFIX, name, NS, value.ToString());
        }
    }
}
