// Replacement for the EasyStorage library's IAsyncSaveDevice and SharedSaveDevice.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>
    /// A storage device that saves and loads files in containers in the background.
    /// </summary>
    public interface IAsyncSaveDevice
    {
        bool IsReady { get; }
        bool FileExists(string containerName, string fileName);
        void SaveAsync(string containerName, string fileName, FileAction saveAction);
        void LoadAsync(string containerName, string fileName, FileAction loadAction);
        event SaveCompletedEventHandler SaveCompleted;
        event LoadCompletedEventHandler LoadCompleted;
    }

    /// <summary>
    /// The one storage device of this machine: a folder named by FPS_SAVE_DIR (default
    /// LocalApplicationData/FPS) with a sub-folder per container. A game component: the
    /// selection and the completion of file work are raised from Update, on the game thread;
    /// the file work itself runs in order on a worker thread.
    /// </summary>
    public sealed class SharedSaveDevice : IGameComponent, IUpdateable, IAsyncSaveDevice
    {
        private string folder;
        private bool selectionPending;
        private Task fileWork = Task.CompletedTask;
        private readonly ConcurrentQueue<Action> completions = new ConcurrentQueue<Action>();

        /// <summary>
        /// Never raised: there is no selector screen to cancel.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
        public event EventHandler DeviceSelected;
        public event SaveCompletedEventHandler SaveCompleted;
        public event LoadCompletedEventHandler LoadCompleted;
        public event EventHandler<EventArgs> EnabledChanged;
        public event EventHandler<EventArgs> UpdateOrderChanged;

        public bool IsReady
        {
            get { return folder != null; }
        }

        public bool Enabled
        {
            get { return true; }
        }

        public int UpdateOrder
        {
            get { return 0; }
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Asks for the device; with a single device it is chosen at the next Update, which
        /// raises DeviceSelected.
        /// </summary>
        public void PromptForDevice()
        {
            selectionPending = true;
        }

        /// <summary>
        /// Releases the device. If one was chosen, DeviceDisconnected is raised; its Response is
        /// not acted on, as the folder cannot be lost and there is nothing to prompt for again.
        /// </summary>
        public void Disconnect()
        {
            selectionPending = false;
            if (folder == null)
                return;
            folder = null;
            if (DeviceDisconnected != null)
                DeviceDisconnected(this, new SaveDeviceEventArgs());
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(Path.Combine(folder, containerName, fileName));
        }

        /// <summary>
        /// Creates (or empties) the file, creating its container, and hands it to saveAction.
        /// </summary>
        public void SaveAsync(string containerName, string fileName, FileAction saveAction)
        {
            string path = Path.Combine(folder, containerName, fileName);
            Queue(delegate
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    saveAction(stream);
                }
            }, delegate(FileActionCompletedEventArgs args)
            {
                if (SaveCompleted != null)
                    SaveCompleted(this, args);
            });
        }

        /// <summary>
        /// Opens the existing file for reading and writing (the game wraps it in a writer) and
        /// hands it to loadAction.
        /// </summary>
        public void LoadAsync(string containerName, string fileName, FileAction loadAction)
        {
            string path = Path.Combine(folder, containerName, fileName);
            Queue(delegate
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                {
                    loadAction(stream);
                }
            }, delegate(FileActionCompletedEventArgs args)
            {
                if (LoadCompleted != null)
                    LoadCompleted(this, args);
            });
        }

        /// <summary>
        /// Chooses the device when asked and raises the completions of finished file work.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (selectionPending)
            {
                selectionPending = false;
                folder = Environment.GetEnvironmentVariable("FPS_SAVE_DIR");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FPS");
                if (DeviceSelected != null)
                    DeviceSelected(this, EventArgs.Empty);
            }

            Action completion;
            while (completions.TryDequeue(out completion))
                completion();
        }

        /// <summary>
        /// Runs work after the file work queued before it, then queues raise with its outcome
        /// for the next Update.
        /// </summary>
        private void Queue(Action work, Action<FileActionCompletedEventArgs> raise)
        {
            fileWork = fileWork.ContinueWith(delegate
            {
                Exception error = null;
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                completions.Enqueue(delegate { raise(new FileActionCompletedEventArgs(error)); });
            }, TaskScheduler.Default);
        }
    }
}
