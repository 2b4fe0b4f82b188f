using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Caliburn.Micro;

#pragma warning disable SYSLIB0011, SYSLIB0050

namespace Core.Serialization
{
    /// <summary>
    /// Saves an object graph to a file with BinaryFormatter and loads it back.
    /// </summary>
    public static class BinarySerialization
    {
        public static void Serialize(object data, string path)
        {
            using (FileStream stream = File.Create(path))
            {
                CreateFormatter().Serialize(stream, data);
            }
        }

        /// <summary>
        /// Throws where the file is missing; gives null where it holds no saved object.
        /// </summary>
        public static object Deserialize(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                try
                {
                    return CreateFormatter().Deserialize(stream);
                }
                catch (SerializationException)
                {
                    return null;
                }
            }
        }

        private static BinaryFormatter CreateFormatter()
        {
            return new BinaryFormatter { SurrogateSelector = new PropertyChangedBaseSelector() };
        }

        /// <summary>
        /// PropertyChangedBase is not [Serializable], so BinaryFormatter refuses the models built
        /// on it; this gives them a surrogate.
        /// </summary>
        private class PropertyChangedBaseSelector : ISurrogateSelector
        {
            private readonly FieldsSurrogate _surrogate = new FieldsSurrogate();
            private ISurrogateSelector _next;

            public void ChainSelector(ISurrogateSelector selector)
            {
                this._next = selector;
            }

            public ISurrogateSelector GetNextSelector()
            {
                return this._next;
            }

            public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
            {
                selector = this;
                if (typeof(PropertyChangedBase).IsAssignableFrom(type))
                {
                    return this._surrogate;
                }

                selector = null;
                return this._next?.GetSurrogate(type, context, out selector);
            }
        }

        /// <summary>
        /// Saves every instance field along the type's hierarchy but [NonSerialized] fields and
        /// event handlers, so IsNotifying comes back with the rest and loaded models still notify.
        /// </summary>
        private class FieldsSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                foreach (FieldInfo field in Fields(obj.GetType()))
                {
                    info.AddValue(Key(field), field.GetValue(obj), field.FieldType);
                }
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                foreach (FieldInfo field in Fields(obj.GetType()))
                {
                    field.SetValue(obj, info.GetValue(Key(field), field.FieldType));
                }

                return obj;
            }

            private static string Key(FieldInfo field)
            {
                return field.DeclaringType.FullName + "." + field.Name;
            }

            private static IEnumerable<FieldInfo> Fields(Type type)
            {
                for (Type current = type; current != null; current = current.BaseType)
                {
                    foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                        {
                            yield return field;
                        }
                    }
                }
            }
        }
    }
}
