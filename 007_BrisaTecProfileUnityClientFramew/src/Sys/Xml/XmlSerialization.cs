/*
 * Reads and writes a single object as a DataContract XML file; Get reverses Save for the same type
 * T.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Xml
{
    public static class XmlSerialization
    {
        public static T Get<T>(string file)
        {
            // A missing file yields default(T), which is null for reference types, instead of an
            // exception.
            T result = default(T);
            if (File.Exists(file))
            { 
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                    result = (T)serializer.ReadObject(fs);
                }
            }
            return result;
        }

        public static void Save<T>(T data, string file) where T : class
        {
            // Saving null deletes any existing file, so a later Get returns the default.
            if (data == null)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            else
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(T));

                // FileMode.Create truncates an existing file, and the output is indented UTF-8.
                using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                using (XmlTextWriter xw = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
                {
                    xw.Formatting = Formatting.Indented;
                    serializer.WriteObject(xw, data);
                }
            }
        }
    }
}
