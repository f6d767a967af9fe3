using System;
using System.IO;
using MelriLor.Core.Storage;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>A fresh engine over an empty save folder for each test.</summary>
    public abstract class Fresh : IDisposable
    {
        protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected Fresh()
        {
            ForgetTutorialListeners();
            CloseStorage();
            FrameLoop.Reset();
            UnityEngine.Application.persistentDataPath = SaveFolder;
            PlayerPrefs.DeleteAll();
        }

        /// <summary>Closes the save store, as quitting does; the next use opens a new instance over the same files.</summary>
        protected static void CloseStorage()
        {
            var instance = typeof(KeyValueStorage).GetField("s_instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var storage = (KeyValueStorage)instance.GetValue(null);
            if (storage != null) storage.Dispose();
        }

        /// <summary>
        /// The tutorial's dismiss event is static, so a message still waiting when a game ends would hear
        /// the next game's taps in this process; a new process starts without listeners.
        /// </summary>
        protected static void ForgetTutorialListeners()
        {
            typeof(TutorialEvents).GetField("OnTutorialDismissed", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        }

        public virtual void Dispose()
        {
            CloseStorage();
            FrameLoop.Reset();
            try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
        }
    }
}
