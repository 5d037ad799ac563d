/*
 * Keeps the item-list and prompt settings as one lazily created ItemList, read from an XML file in
 * the user's application data folder on first use and written back by SaveConfig. ItemList.Note
 * and ClientPrompt.Prompt both go through instanceOf, so whichever is read first loads the file.
 * Defaults set in the constructors cover any value the file lacks.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using PELDEBEX.Client.Framework.DateBrowser.EventArgs;

namespace PELDEBEX.Client.Config
{
    public enum ItemListView { PELDEBEX }
    public enum Permission { AllowDeleteItems }

    public class ClientPrompt
    {
        public ClientPrompt()
        {
            // With the default of 1, deleting even a single item asks first.
            ListItemsConfirmDelete = 1;
        }

        /// <summary>
        /// Deleting at least this many items asks the user first.
        /// </summary>
        public int ListItemsConfirmDelete { get; set; }

        public static ClientPrompt Prompt
        {
            get { return ItemList.instanceOf().Prompt; }
        }
    }

    public class ItemListNote
    {
        public ItemListNote()
        {
            DateValue = new DateBrowserValue();
        }

        public ItemListView CompanyView { get; set; }
        public DateBrowserValue DateValue { get; set; }
        public bool ShowPreview { get; set; }
    }

    /// <summary>
    /// The settings of the item lists, kept in ConfigFile.
    /// </summary>
    public class ItemList
    {
        /// <summary>
        /// Not readonly, so it can point elsewhere, but only before the first instanceOf call,
        /// which is the only time it is read for loading.
        /// </summary>
        public static string ConfigFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PELDEBEX", "ItemList.xml");
        private static ItemList s_instance;

        public ItemList()
        {
            NoteList = new ItemListNote();
            Prompt = new ClientPrompt();
        }

        public ItemListNote NoteList { get; set; }
        public ClientPrompt Prompt { get; set; }

        public static ItemListNote Note
        {
            get { return instanceOf().NoteList; }
        }

        public static ItemList instanceOf()
        {
            if (s_instance == null)
            {
                // XmlSerializer builds the object with the parameterless constructor and then sets
                // only the elements present in the file; with no file the constructor defaults
                // stand alone.
                if (File.Exists(ConfigFile))
                    using (FileStream stream = File.OpenRead(ConfigFile))
                        s_instance = (ItemList)new XmlSerializer(typeof(ItemList)).Deserialize(stream);
                else
                    s_instance = new ItemList();
            }
            return s_instance;
        }

        public void SaveConfig()
        {
            // CreateDirectory does nothing when the folder already exists; File.Create replaces
            // any earlier file.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            using (FileStream stream = File.Create(ConfigFile))
                new XmlSerializer(typeof(ItemList)).Serialize(stream, this);
        }
    }
}
