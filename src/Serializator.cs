/*
 * Saves and loads UserLocalData as a file: BinaryFormatter output passes through a DES
 * CryptoStream on write, and reading runs the same chain in reverse with the same key and IV. The
 * formatter and cipher are static and shared by both calls. A custom binder limits which types
 * deserialization may create, so a file naming any other type fails to load.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using UnityEngine;
using System;
using System.Security;

public class Serializator : MonoBehaviour
{
    private static DESCryptoServiceProvider _des = new DESCryptoServiceProvider();

    private static BinaryFormatter _formatter = new BinaryFormatter { Binder = new LocalDataBinder() };
        
    /// <summary>
    /// DES takes an 8-byte key and IV, so each string must encode to exactly 8 ASCII bytes.
    /// </summary>
    private static byte[] KEY = Encoding.ASCII.GetBytes("<DESKEY>");

    private static byte[] IV = Encoding.ASCII.GetBytes("<DES_IV>");

    public static void SerializeLocalData(UserLocalData data, string filePath)
    {
        // FileMode.Create truncates an existing file; the inner CryptoStream is disposed first,
        // which writes the final padded block before the file closes.
        using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
        {
            using (CryptoStream crypt = new CryptoStream(stream, _des.CreateEncryptor(KEY, IV), CryptoStreamMode.Write))
            {
                _formatter.Serialize(crypt, data);
            }
        }
    }

    public static UserLocalData DeserializeLocalData(string filePath)
    {
        // A missing file throws, and a file written with another key or cut short fails during
        // decryption or deserialization.
        using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            using (CryptoStream crypt = new CryptoStream(stream, _des.CreateDecryptor(KEY, IV), CryptoStreamMode.Read))
            {
                UserLocalData data = (UserLocalData)_formatter.Deserialize(crypt);

                return data;
            }
        }
    }

    private sealed class LocalDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Resolves "type, assembly" and rejects both unknown and disallowed types with a
            // SerializationException.
            Type type = Type.GetType(typeName + ", " + assemblyName);

            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Type is not allowed: " + typeName);
            }

            return type;
        }

        /// <summary>
        /// Arrays follow their element type: List&lt;int&gt;[] passes because List`1 comes from the
        /// core library's System.Collections.Generic and int is primitive, while other non-generic
        /// types pass only if defined in this class's assembly.
        /// </summary>
        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }

            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
            {
                return true;
            }

            if (type.IsGenericType)
            {
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                    {
                        return false;
                    }
                }

                Type definition = type.GetGenericTypeDefinition();

                return (definition.Assembly == typeof(object).Assembly && definition.Namespace == "System.Collections.Generic")
                       || definition.Assembly == typeof(Serializator).Assembly;
            }

            return type.Assembly == typeof(Serializator).Assembly;
        }
    }
}
