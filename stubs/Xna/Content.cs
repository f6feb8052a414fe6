// Stands in for Microsoft XNA Framework 3.1, which runs only on Windows with DirectX and which no registry
// serves: content loading. Load<T>(name) opens <program folder>/<RootDirectory>/<name>.xnb; a type that the
// game reads itself, through its ContentTypeReader, is read from the file; any other comes back blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) { ServiceProvider = serviceProvider; }

        public IServiceProvider ServiceProvider { get; }
        public string RootDirectory { get; set; } = "";

        public T Load<T>(string assetName)
        {
            string name = assetName.Replace('\\', '/');
            if (loaded.TryGetValue(name, out object asset))
                return (T)asset;

            string file = Path.Combine(AppContext.BaseDirectory, RootDirectory, name + ".xnb");
            if (!File.Exists(file))
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");

            Type readerType = typeof(T).Assembly.GetTypes().FirstOrDefault(type => !type.IsAbstract && typeof(ContentTypeReader<T>).IsAssignableFrom(type));
            if (readerType == null)
                asset = Activator.CreateInstance(typeof(T), true);
            else
                using (ContentReader input = new ContentReader(this, File.OpenRead(file)))
                    asset = ((ContentTypeReader<T>)Activator.CreateInstance(readerType)).ReadAsset(input);

            loaded[name] = asset;
            return (T)asset;
        }
    }

    public class ContentReader : BinaryReader
    {
        internal ContentReader(ContentManager contentManager, Stream input) : base(input) { ContentManager = contentManager; }

        public ContentManager ContentManager { get; }
    }

    public abstract class ContentTypeReader<T>
    {
        protected abstract T Read(ContentReader input, T existingInstance);

        internal T ReadAsset(ContentReader input) => Read(input, default);
    }
}
