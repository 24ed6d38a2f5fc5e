/*
 * Extension methods that write values as XML attributes under the "data" prefix, bound to the
 * "urn:data" namespace. The object overload is the one the exporters in UtmlTypeParser call. It
 * formats Vector3 and Vector2 itself and sends every other value through ValueConvert.
 */
using AlvoVel;
using System;
using System.Text;
using UnityEngine;
using System.Xml;

namespace UTML
{
    public static class XmlDocumentExtensions
    {
        public const string PREFIX = "data";
        public const string NS = "urn:data";

        /// <summary>
        /// Invariant formatting always uses '.' as the decimal point whatever the current culture,
        /// so Vector3(1.5, 0, 2) becomes "1.5,0,2".
        /// </summary>
        public static void WriteAttributeData(this XmlWriter writer, StringBuilder builder, string name, object value)
        {
            // a vector as "x,y,z" (or "x,y"), as the loader reads a Transform's values
            var text = value is Vector3 v3 ? FormattableString.Invariant($"{v3.x},{v3.y},{v3.z}") : value is Vector2 v2 ? FormattableString.Invariant($"{v2.x},{v2.y}") : ValueConvert.ConvertCast<string>(value);
            writer.WriteAttributeString(PREFIX, name, NS, text);
        }

        public static void WriteAttributeData(this XmlWriter writer, string name, string value)
        {
            writer.WriteAttributeString(PREFIX, name, NS, value);
        }

        public static void WriteAttributeData(this XmlWriter writer, string name, bool value)
        {
            // Spelled out explicitly, giving the same text as bool.ToString().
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
