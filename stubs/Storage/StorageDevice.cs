// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageDevice, which MonoGame does not have.
// There is no device to choose: the selector gives at once the one device, a folder on this machine.
// Its root is STARCROSS_SAVE_ROOT when that environment variable is set, else "SavedGames" in the
// user's local application data folder. Each container is a sub-folder named after the container.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string root;

        StorageDevice(string root)
        {
            this.root = root;
        }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            string root = Environment.GetEnvironmentVariable("STARCROSS_SAVE_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create), "SavedGames");
            return new CompletedResult(new StorageDevice(root), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return new CompletedResult(new StorageContainer(displayName, Path.Combine(root, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }

        sealed class CompletedResult : IAsyncResult
        {
            public readonly object Value;
            readonly object state;
            readonly ManualResetEvent handle = new ManualResetEvent(true);

            public CompletedResult(object value, AsyncCallback callback, object state)
            {
                Value = value;
                this.state = state;
                if (callback != null)
                    callback(this);
            }

            public object AsyncState { get { return state; } }
            public WaitHandle AsyncWaitHandle { get { return handle; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
