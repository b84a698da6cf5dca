/*
 * Runs each test on a fresh phone host whose files live in a new temporary folder. Store seeds
 * files before the app starts, while StoreFile and Setting read back what the app wrote. Run
 * returns only the output printed by its own commands, and Dispose closes the phone before
 * deleting the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mydays.Tests
{
    /// <summary>A new phone with a new data folder, driven by the host's commands.</summary>
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// Receives everything the phone prints. Run clears it before each batch of commands.
        /// </summary>
        private readonly StringWriter output = new StringWriter();

        protected PhoneTest()
        {
            // A new GUID in "N" form gives each test its own folder, so no test sees another's
            // files.
            DataFolder = Path.Combine(Path.GetTempPath(), "mydays-test-" + Guid.NewGuid().ToString("N"));
            Phone = new Phone(DataFolder, output);
        }

        /// <summary>
        /// The app's isolated store lives in the "store" subfolder of this folder.
        /// </summary>
        protected string DataFolder { get; private set; }

        /// <summary>Four events: k1 past (category 2), k2 later, k3 past, k4 later (category 3), in tile order.</summary>
        protected const string SeedData = @"<ArrayOfItemData>
  <ItemData><Key>k1</Key><Content>Alpha</Content><StartFrom>0</StartFrom><DoneDate>2001/01/01</DoneDate><MakeDate>2001/01/01</MakeDate><UpdateDate>2001/05/01 10:00:00</UpdateDate><TileOrder>0</TileOrder><Category>2</Category></ItemData>
  <ItemData><Key>k2</Key><Content>Bravo</Content><StartFrom>0</StartFrom><DoneDate>2099/03/01</DoneDate><MakeDate>2001/01/01</MakeDate><UpdateDate>2001/03/01 10:00:00</UpdateDate><TileOrder>1</TileOrder><Category>1</Category></ItemData>
  <ItemData><Key>k3</Key><Content>Charlie</Content><StartFrom>1</StartFrom><DoneDate>2020/12/10</DoneDate><MakeDate>2001/01/01</MakeDate><UpdateDate>2001/07/01 10:00:00</UpdateDate><TileOrder>2</TileOrder><Category>1</Category></ItemData>
  <ItemData><Key>k4</Key><Content>Delta</Content><StartFrom>0</StartFrom><DoneDate>2090/01/05</DoneDate><MakeDate>2001/01/01</MakeDate><UpdateDate>2001/01/01 10:00:00</UpdateDate><TileOrder>3</TileOrder><Category>3</Category></ItemData>
</ArrayOfItemData>";

        /// <summary>Puts a file into the app's store before the app starts.</summary>
        protected void Store(string name, string content)
        {
            // Creates any missing folders, so names with subpaths also work.
            string path = Path.Combine(DataFolder, "store", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        protected string StoreFile(string name)
        {
            string path = Path.Combine(DataFolder, "store", name);
            // Returns null, not an exception, when the app has not written the file, which lets
            // tests check for removal.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        protected Phone Phone { get; private set; }

        /// <summary>Runs the commands and returns what they printed.</summary>
        protected string Run(params string[] commands)
        {
            // Clearing the buffer first means the returned text belongs to these commands only.
            output.GetStringBuilder().Clear();
            foreach (string command in commands)
            {
                Phone.Run(command);
            }
            return output.ToString();
        }

        protected string Setting(string key)
        {
            // Finds the settings element whose key attribute matches. First throws if no such
            // setting has been written.
            return XElement.Parse(StoreFile("__ApplicationSettings")).Elements().First(e => (string)e.Attribute("key") == key).Value;
        }

        public void Dispose()
        {
            // Closing first lets the app finish its close work before the folder is deleted.
            Phone.Run("close");
            Directory.Delete(DataFolder, true);
        }
    }
}
