// A stand-in for XNA Framework 3.1 (Microsoft.Xna.Framework.Storage, .GamerServices and .Media): one storage
// device, whose containers are real folders at SavedGames/<name> under the user's home folder (HOME).
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal StorageDevice() { }

        public StorageContainer OpenContainer(string titleName)
        {
            string home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return new StorageContainer(Directory.CreateDirectory(System.IO.Path.Combine(home, "SavedGames", titleName)).FullName);
        }
    }

    public class StorageContainer : IDisposable
    {
        public string Path { get; private set; }
        internal StorageContainer(string path) { Path = path; }
        public void Dispose() { }
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        class Answered : IAsyncResult
        {
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            // No selector is shown: the callback runs on the caller's thread before this returns,
            // and the result is always complete.
            IAsyncResult result = new Answered { AsyncState = state };
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result) { return new StorageDevice(); }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    // The game imports this namespace but calls nothing in it.
    public static class MediaPlayer
    {
    }
}
