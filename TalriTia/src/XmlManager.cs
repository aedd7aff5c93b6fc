/*
 * Saves objects to xml files and loads them back through an XmlSerializer built for the static
 * type T or T[], optionally under a custom root element name. Each call opens the file by path,
 * serializes or deserializes the whole object, then closes the stream.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace TalriTia
{
    public class XmlManager
    {
        public static void Serialize<T>(String file, T obj)
        {
            // StreamWriter creates the file or overwrites an existing one.
            TextWriter writer = new StreamWriter(file);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(writer, obj);
            writer.Close();
        }

        public static T Deserialize<T>(String file)
        {
            TextReader reader = new StreamReader(file);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            T ret = (T)serializer.Deserialize(reader);
            reader.Close();
            return ret;
        }

        public static void Serialize<T>(String file, T obj, String rootName)
        {
            TextWriter writer = new StreamWriter(file);
            // A file written with a custom root name must be read back with the same name, since
            // the plain Deserialize expects the default root for T.
            XmlSerializer serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(rootName));
            serializer.Serialize(writer, obj);
            writer.Close();
        }

        public static T Deserialize<T>(String file, String rootName)
        {
            TextReader reader = new StreamReader(file);
            XmlSerializer serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(rootName));
            T ret = (T)serializer.Deserialize(reader);
            reader.Close();
            return ret;
        }

        public static void SerializeArray<T>(String file, T[] array, String rootName)
        {
            TextWriter writer = new StreamWriter(file);
            XmlSerializer serializer = new XmlSerializer(typeof(T[]), new XmlRootAttribute(rootName));
            serializer.Serialize(writer, array);
            writer.Close();
        }
    }
}
