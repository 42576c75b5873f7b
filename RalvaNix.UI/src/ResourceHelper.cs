/*
 * Reads resources embedded in this assembly. GetEmbeddedResource copies the named manifest
 * resource stream into memory and returns the bytes, and SaveEmbeddedResourceAsFile writes them to
 * the given path.
 */
using System.IO;
using System.Reflection;

namespace RalvaNix.UI
{
    /// <summary>
    /// Встроенные ресурсы сборки интерфейса
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// The resource's bytes, null when there is no such resource
        /// </summary>
        public static byte[] GetEmbeddedResource(string resourceName)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // An unknown name gives a null stream, so the result is null and the save writes
                // no file.
                if (stream == null)
                {
                    return null;
                }
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }

        public static void SaveEmbeddedResourceAsFile(string resourceName, string destinationPath)
        {
            var bytes = GetEmbeddedResource(resourceName);
            if (bytes != null)
            {
                // WriteAllBytes replaces any file already at the path.
                File.WriteAllBytes(destinationPath, bytes);
            }
        }
    }
}
