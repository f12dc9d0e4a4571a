/*
 * Helpers for the bundle cache folder under persistentDataPath and for byte-wise XOR of file data
 * with a fixed repeating key. Because XOR undoes itself, EncryptFile and DecryptFile perform the
 * same operation.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace Studio
{
    public static class BundleUtils
    {
        static readonly byte[] Key = Encoding.UTF8.GetBytes("SBundleUtils");

        public static string GetCachePath()
        {
            string path = Path.Combine(Application.persistentDataPath, "AssetBundles");
            Directory.CreateDirectory(path);
            return path;
        }

        public static byte[] EncryptFile(byte[] data)
        {
            return Xor(data);
        }

        public static byte[] DecryptFile(byte[] data)
        {
            return Xor(data);
        }

        public static void WriteFile(byte[] data, string path, bool isOverride)
        {
            // Without isOverride, an existing file is kept unchanged.
            if (!isOverride && File.Exists(path))
            {
                return;
            }
            // Creates the parent folders first; null data writes an empty file.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, data ?? new byte[0]);
        }

        static byte[] Xor(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // The key repeats every Key.Length bytes, and the output has the same length as
                // the input.
                result[i] = (byte)(data[i] ^ Key[i % Key.Length]);
            }
            return result;
        }
    }
}
