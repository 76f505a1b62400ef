// Stand-in for UnityEngine.AssetBundle (headless). Stand-in format: a zip archive; each entry becomes an object by its extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        List<Object> objects;

        /// <summary>
        /// Reads a zip archive: ".wav" -> AudioClip, ".png" -> Texture2D followed by a Sprite of the same name over the whole image,
        /// anything else -> TextAsset, in entry-name order (mainAsset is the first). Objects are named by the entry's file name less its last extension. Null if not a zip.
        /// </summary>
        internal static AssetBundle FromBytes(string name, byte[] data)
        {
            var bundle = new AssetBundle { name = name, objects = new List<Object>() };
            try
            {
                using var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
                foreach (var entry in zip.Entries.OrderBy(e => e.FullName, System.StringComparer.Ordinal))
                {
                    if (entry.FullName.EndsWith("/")) continue;
                    var bytes = new MemoryStream();
                    using (var s = entry.Open()) s.CopyTo(bytes);
                    byte[] b = bytes.ToArray();
                    string objName = Path.GetFileNameWithoutExtension(entry.Name);
                    switch (Path.GetExtension(entry.Name).ToLowerInvariant())
                    {
                        case ".wav": bundle.objects.Add(AudioClip.FromWav(objName, b)); break;
                        case ".png":
                            var tex = Texture2D.FromPng(objName, b);
                            bundle.objects.Add(tex);
                            bundle.objects.Add(new Sprite { name = objName, tex = tex, area = new Rect(0, 0, tex.width, tex.height) });
                            break;
                        default: bundle.objects.Add(new TextAsset { name = objName, data = b }); break;
                    }
                }
            }
            catch (InvalidDataException) { return null; }
            return bundle;
        }

        /// <summary>The object made from the archive's first entry.</summary>
        public Object mainAsset { get { return objects.Count > 0 ? objects[0] : null; } }

        public Object Load(string name) { return Load(name, typeof(Object)); }
        public Object Load(string name, Type type)
        {
            return objects.Find(o => o.name == name && type.IsInstanceOfType(o));
        }
        public Object[] LoadAll() { return objects.ToArray(); }

        /// <summary>Frees the bundle; with true the objects made from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in objects) DestroyImmediate(o);
            objects.Clear();
        }
    }
}
