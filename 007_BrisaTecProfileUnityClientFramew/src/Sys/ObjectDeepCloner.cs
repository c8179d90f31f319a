using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    public static class ObjectDeepCloner
    {
        /// <summary>
        /// Deep clone the serializable object. This is done by serializing the
        /// object and immediately deserializing it. Hense, the clone is a brand
        /// new copy.
        /// </summary>
        public static T Clone<T>(T source)
        {
            // Make sure the object can be serialized.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object.
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }

            IFormatter formatter = new BinaryFormatter();
            System.IO.Stream stream = new System.IO.MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                // The stream must be rewound after writing, or Deserialize starts at the end.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
