// A stand-in for XNA Framework 3.1 (Microsoft.Xna.Framework.Content): content files are blank placeholders.
// A texture, font, effect or model comes back blank; a model whose file is not empty carries the Tag that the
// game's content reader named in the file reads; any other type is read from its file by the game's reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Load hands back a cached asset by name if there is one; otherwise it opens
    /// RootDirectory/name.xnb under the app's base folder, builds the asset, wraps any failure in
    /// ContentLoadException and caches the result until Unload.
    /// </summary>
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ContentManager : IDisposable
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public T Load<T>(string assetName)
        {
            object asset;
            if (loaded.TryGetValue(assetName, out asset))
                return (T)asset;
            string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName + ".xnb");
            try
            {
                using (ContentReader reader = new ContentReader(File.OpenRead(path)))
                {
                    if (typeof(T) == typeof(Model) && reader.BaseStream.Length > 0)
                    {
                        Model model = new Model();
                        string readerName = reader.ReadString();
                        Type readerType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(readerName, false)).First(t => t != null);
                        model.Tag = ReadWith(readerType, reader);
                        asset = model;
                    }
                    else if ((asset = ContentReader.Blank(typeof(T))) == null)
                    {
                        // The game's own reader of T stands in the assembly that holds T.
                        Type readerType = typeof(T).Assembly.GetTypes().First(t => !t.IsAbstract && typeof(ContentTypeReader<T>).IsAssignableFrom(t));
                        asset = ReadWith(readerType, reader);
                    }
                }
            }
            catch (Exception e)
            {
                throw new ContentLoadException("Error loading \"" + assetName + "\".", e);
            }
            loaded[assetName] = asset;
            return (T)asset;
        }

        static object ReadWith(Type readerType, ContentReader reader)
        {
            return ((ContentTypeReader)Activator.CreateInstance(readerType, true)).ReadAsset(reader);
        }

        /// <summary>
        /// This only forgets the cached assets, unlike XNA, whose Unload also disposes them.
        /// </summary>
        public void Unload() { loaded.Clear(); }
        public void Dispose() { Unload(); }
    }

    public class ContentReader : BinaryReader
    {
        internal ContentReader(Stream input) : base(input) { }

        // A placeholder type is blank and reads nothing.
        internal static object Blank(Type type)
        {
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D();
            if (type == typeof(SpriteFont)) return new SpriteFont();
            if (type == typeof(Effect)) return new Effect(null);
            if (type == typeof(Model)) return new Model();
            return null;
        }

        /// <summary>
        /// This reads nothing from the stream, unlike XNA's ReadObject, which reads the object
        /// written there.
        /// </summary>
        public T ReadObject<T>() { return (T)Blank(typeof(T)); }
    }

    public abstract class ContentTypeReader
    {
        internal abstract object ReadAsset(ContentReader input);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        protected internal abstract T Read(ContentReader input, T existingInstance);
        internal override object ReadAsset(ContentReader input) { return Read(input, default(T)); }
    }
}
