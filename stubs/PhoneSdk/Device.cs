/*
 * Stand-in for the phone itself: what the stand-ins in this library share with the phone host
 * (stubs/PhoneHost). The host names the data folder, answers message boxes, lets queued work run
 * once the current input has been handled, and prints what the phone shows.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PhoneStub
{
    public static class Device
    {
        /// <summary>The phone's data folder: store/ is the app's isolated store, drive/ the cloud drive.</summary>
        public static string DataFolder { get; set; }

        public static string StoreFolder
        {
            get { return Path.Combine(DataFolder, "store"); }
        }

        public static string DriveFolder
        {
            get { return Path.Combine(DataFolder, "drive"); }
        }

        /// <summary>Where the phone says what it did: a message box's text, a store page opened.</summary>
        public static Action<string> Log = Console.WriteLine;

        /// <summary>The host's answers to the next message boxes; OK when none is given.</summary>
        public static readonly Queue<bool> Answers = new Queue<bool>();

        private static readonly Queue<Action> pending = new Queue<Action>();

        /// <summary>Queues work that runs after the current input has been handled.</summary>
        public static void Post(Action action)
        {
            pending.Enqueue(action);
        }

        /// <summary>Runs queued work, and the work that it queues, until none is left.</summary>
        public static void RunPending()
        {
            while (pending.Count > 0)
            {
                pending.Dequeue()();
            }
        }

        public static void ClearPending()
        {
            pending.Clear();
        }
    }
}
