using System;
using System.IO;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mydays.Tests
{
    /// <summary>A new phone with a new data folder, driven by the host's commands.</summary>
    public abstract class PhoneTest : IDisposable
    {
        private readonly StringWriter output = new StringWriter();

        protected PhoneTest()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "mydays-test-" + Guid.NewGuid().ToString("N"));
            Phone = new Phone(DataFolder, output);
        }

        protected string DataFolder { get; private set; }
        protected Phone Phone { get; private set; }

        /// <summary>Runs the commands and returns what they printed.</summary>
        protected string Run(params string[] commands)
        {
            output.GetStringBuilder().Clear();
            foreach (string command in commands)
            {
                Phone.Run(command);
            }
            return output.ToString();
        }

        public void Dispose()
        {
            Phone.Run("close");
            Directory.Delete(DataFolder, true);
        }
    }
}
