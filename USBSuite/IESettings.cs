/*
 * Backs up and restores Internet Explorer user data: the Favorites and History folders go into
 * password-protected zip archives, and a fixed set of registry keys goes into an XML file. On
 * export, exportSettings resets regValues and then calls readRegistry (recursive) and readValues.
 * Each of those appends one RegistryKey element per value, and exportSettings writes the text out
 * at the end. importSettings clears most of those keys and writes each element back, reading
 * children by position, so the Path, ValueName, ValueType, Value order used by the readers must
 * match it. UnZipFiles restores an archive whose entry names start at the Favorites folder name,
 * which is how ZipFavorites writes them; GenerateFileList supplies the file lists for both zip
 * writers.
 */
namespace USB_Suite
{
    using ICSharpCode.SharpZipLib.Zip;
    using Microsoft.Win32;
    using System;
    using System.Collections;
    using System.IO;
    using System.Security;
    using System.Xml;

    /// <summary>
    /// The only instance state is regValues, so two exports running at once on one instance would
    /// append into the same buffer.
    /// </summary>
    public class IESettings
    {
        /// <summary>
        /// Accumulates the export XML as text; exportSettings resets and closes it, and
        /// readRegistry and readValues only append to it.
        /// </summary>
        public string regValues = "";

        public IESettings()
        {
        }

        /// <summary>
        /// Replaces the current Favorites with the archive's contents, extracting each entry
        /// relative to the folder that holds Favorites.
        /// </summary>
        public void UnZipFiles(string zipPath)
        {
            // The archive is tested first, so a missing, unreadable or corrupt one throws before
            // anything is deleted.
            using (ZipFile archive = new ZipFile(zipPath))
            {
                // Must match the password ZipFavorites sets, or TestArchive cannot read the
                // encrypted entry data.
                archive.Password = "<zip-password>";
                // Passing true tests entry data as well as headers, so a damaged entry fails here
                // rather than halfway through extraction.
                if (!archive.TestArchive(true))
                {
                    throw new ZipException(zipPath + " is corrupt.");
                }
            }
            // The current favorites are removed next so the restore replaces them rather than
            // merging; files that cannot be deleted stay, but a failing directory delete throws
            // out of the method.
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            foreach (string file in Directory.GetFiles(folderPath))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                }
            }
            foreach (string directory in Directory.GetDirectories(folderPath))
            {
                Directory.Delete(directory, true);
            }
            // Takes the parent of Favorites, e.g. "C:\Profile\Favorites" gives "C:\Profile", so an
            // entry named "Favorites\a.url" lands back inside Favorites.
            string path = folderPath.Substring(0, folderPath.LastIndexOf(@"\"));
            // The archive is opened a second time as a forward-only stream, so entries are read in
            // stored order with no index lookups.
            ZipInputStream stream = new ZipInputStream(File.OpenRead(zipPath));
            stream.Password = "<zip-password>";
            while (true)
            {
                ZipEntry nextEntry = stream.GetNextEntry();
                if (nextEntry == null)
                {
                    // The stream is closed only on this path, after the last entry has been read.
                    stream.Close();
                    return;
                }
                string targetDir = path;
                string fileName = Path.GetFileName(nextEntry.Name);
                // Creating a directory that already exists does nothing, so this is harmless on
                // every pass.
                if (targetDir != "")
                {
                    Directory.CreateDirectory(targetDir);
                }
                // Skips directory entries, whose file name is empty, and any entry with ".ini"
                // anywhere in its name, such as a folder's desktop.ini.
                if ((fileName != string.Empty) && (nextEntry.Name.IndexOf(".ini") < 0))
                {
                    string name = targetDir + @"\" + nextEntry.Name;
                    // Drops a space that follows a separator, e.g. "C:\Profile\ Favorites\a.url"
                    // becomes "C:\Profile\Favorites\a.url".
                    name = name.Replace(@"\ ", @"\");
                    string baseDir = Path.GetFullPath(targetDir);
                    // The trailing separator keeps "C:\Profile" from prefix-matching a sibling
                    // such as "C:\ProfileX".
                    if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        baseDir += Path.DirectorySeparatorChar;
                    }
                    name = Path.GetFullPath(name);
                    // Entries that resolve outside the target folder are skipped, e.g. "..\a.url"
                    // under "C:\Profile" resolves to "C:\a.url".
                    if (!name.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    string directoryName = Path.GetDirectoryName(name);
                    if (!Directory.Exists(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                    // File.Create overwrites a file of the same name.
                    FileStream output = File.Create(name);
                    int count = 0x800;
                    // Copies in 2048-byte chunks; Read returns 0 at the end of the current entry,
                    // not the end of the archive.
                    byte[] buffer = new byte[0x800];
                    while (true)
                    {
                        count = stream.Read(buffer, 0, buffer.Length);
                        if (count <= 0)
                        {
                            output.Close();
                            break;
                        }
                        output.Write(buffer, 0, count);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the History folder to History.zip inside zipDestination by staging a copy under
        /// C:\History, zipping it and deleting the copy.
        /// </summary>
        public void ZipHistory(string zipDestination)
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.History);
            // Both listings are taken before staging starts.
            string[] directories = Directory.GetDirectories(folderPath);
            string[] files = Directory.GetFiles(folderPath);
            // History is staged in C:\History, copying files at most two folder levels deep,
            // before zipping; the staging folder is removed afterwards.
            Directory.CreateDirectory("C:\\History");
            foreach (string file in files)
            {
                // Keeps the text after the last backslash, e.g. "C:\H\a.dat" has its last
                // backslash at 4 and length 10, so Substring(5, 5) gives "a.dat".
                string destFileName = "c:\\History\\" + file.Substring(file.LastIndexOf(@"\") + 1, (file.Length - file.LastIndexOf(@"\")) - 1);
                File.Copy(file, destFileName, true);
            }
            foreach (string directory in directories)
            {
                string dirName = directory.Substring(directory.LastIndexOf(@"\") + 1, (directory.Length - directory.LastIndexOf(@"\")) - 1);
                Directory.CreateDirectory("c:\\History\\" + dirName);
                string[] subFiles = Directory.GetFiles(directory);
                foreach (string subFile in subFiles)
                {
                    File.Copy(subFile, "c:\\History\\" + dirName + @"\" + subFile.Substring(subFile.LastIndexOf(@"\") + 1, (subFile.Length - subFile.LastIndexOf(@"\")) - 1), true);
                }
                string[] subDirectories = Directory.GetDirectories(directory);
                foreach (string subDirectory in subDirectories)
                {
                    string subDirName = subDirectory.Substring(subDirectory.LastIndexOf(@"\") + 1, (subDirectory.Length - subDirectory.LastIndexOf(@"\")) - 1);
                    Directory.CreateDirectory("c:\\History\\" + dirName + @"\" + subDirName);
                    string[] innerFiles = Directory.GetFiles(subDirectory);
                    foreach (string innerFile in innerFiles)
                    {
                        File.Copy(innerFile, @"C:\History\" + dirName + @"\" + subDirName + @"\" + innerFile.Substring(innerFile.LastIndexOf(@"\") + 1, (innerFile.Length - innerFile.LastIndexOf(@"\")) - 1), true);
                    }
                }
            }
            string strRootDirectory = "C:\\History";
            // File.Create below overwrites any existing History.zip.
            string filename = zipDestination + @"\History.zip";
            ArrayList fileList = this.GenerateFileList(strRootDirectory);
            // GetParent("C:\History") is "C:\", length 3, which already ends in a separator, so no
            // extra 1 is added and "C:\History\a.dat" becomes entry "History\a.dat".
            int length = Directory.GetParent(strRootDirectory).ToString().Length;
            ZipOutputStream stream = new ZipOutputStream(File.Create(filename));
            stream.Password = "<zip-password>";
            stream.SetLevel(9);
            foreach (string entryPath in fileList)
            {
                // The entry name is the path with the parent prefix removed, so the archive is
                // rooted at the History folder name.
                ZipEntry entry = new ZipEntry(entryPath.Remove(0, length));
                stream.PutNextEntry(entry);
                // Paths ending in "/" are GenerateFileList's empty-folder markers; they get an
                // entry but no data.
                if (!entryPath.EndsWith("/"))
                {
                    FileStream input = File.OpenRead(entryPath);
                    // Reads the whole file into memory with a single Read call sized to the file's
                    // length.
                    byte[] buffer = new byte[input.Length];
                    input.Read(buffer, 0, buffer.Length);
                    stream.Write(buffer, 0, buffer.Length);
                    input.Close();
                }
            }
            stream.Finish();
            stream.Close();
            // This line is reached only if every copy and write above succeeded.
            Directory.Delete(strRootDirectory, true);
        }

        /// <summary>
        /// Writes the Favorites tree to Favs.zip inside zipDestination, naming entries from the
        /// Favorites folder name down.
        /// </summary>
        public void ZipFavorites(string zipDestination)
        {
            string strDir = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            string filename = zipDestination + @"\Favs.zip";
            ArrayList fileList = this.GenerateFileList(strDir);
            int length = Directory.GetParent(strDir).ToString().Length;
            // The extra 1 drops the separator after the parent, e.g. "C:\Profile" has length 10,
            // so 11 characters are removed and "C:\Profile\Favorites\a.url" becomes
            // "Favorites\a.url".
            length++;
            ZipOutputStream stream = new ZipOutputStream(File.Create(filename));
            stream.Password = "<zip-password>";
            stream.SetLevel(9);
            foreach (string entryPath in fileList)
            {
                ZipEntry entry = new ZipEntry(entryPath.Remove(0, length));
                stream.PutNextEntry(entry);
                if (!entryPath.EndsWith("/"))
                {
                    FileStream input = File.OpenRead(entryPath);
                    byte[] buffer = new byte[input.Length];
                    input.Read(buffer, 0, buffer.Length);
                    stream.Write(buffer, 0, buffer.Length);
                    input.Close();
                }
            }
            // Finish writes the archive's central directory; Close then closes the underlying
            // file.
            stream.Finish();
            stream.Close();
        }

        /// <summary>
        /// Returns every file under Dir, recursively, with Dir's own files first and then each
        /// subfolder's files in listing order.
        /// </summary>
        private ArrayList GenerateFileList(string Dir)
        {
            ArrayList list = new ArrayList();
            bool isEmpty = true;
            foreach (string file in Directory.GetFiles(Dir))
            {
                list.Add(file);
                isEmpty = false;
            }
            // A folder with no files and no subfolders is recorded as Dir + "/" so the archive
            // keeps it. A folder holding only subfolders gets no marker, because its subfolders
            // keep it.
            if (isEmpty && (Directory.GetDirectories(Dir).Length == 0))
            {
                list.Add(Dir + @"/");
            }
            foreach (string subDir in Directory.GetDirectories(Dir))
            {
                foreach (object item in this.GenerateFileList(subDir))
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Builds the registry XML, writes it to fileName (overwriting any existing file) and
        /// returns the stage last entered.
        /// </summary>
        public string exportSettings(string fileName)
        {
            // Resetting here keeps a second export from repeating the first one's elements.
            this.regValues = "<RegistryKeys>";
            StreamWriter writer = new StreamWriter(fileName, false);
            string stage = "";
            try
            {
                stage = "reading MAIN";
                // Key type 1 opens under HKEY_CURRENT_USER and any other value opens under
                // HKEY_LOCAL_MACHINE; readRegistry also walks all subkeys.
                this.readRegistry(1, @"Software\Microsoft\Internet Explorer\Main");
                stage = "reading NEW WINDOW";
                this.readRegistry(1, @"Software\Microsoft\Internet Explorer\New Windows");
                stage = "reading TYPED URL";
                this.readRegistry(1, @"Software\Microsoft\Internet Explorer\TypedURLs");
                stage = "reading IE SETTINGS";
                // readValues takes only this key's own values, so subkeys such as Zones are left
                // out except where listed below.
                this.readValues(1, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings");
                stage = "reading P3P";
                this.readRegistry(1, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\P3P");
                stage = "reading XoNEMAP";
                this.readRegistry(1, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap");
                stage = "reading ZONE1";
                this.readValues(1, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\1");
                stage = "reading ZONE 2";
                this.readValues(1, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\2");
                stage = "reading ZONE 3";
                this.readValues(1, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3");
                stage = "reading ZONE 4";
                this.readValues(1, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\4");
                stage = "reading LOCAL POLICIES";
                this.readRegistry(2, @"SOFTWARE\Microsoft\Windows\CurrentVersion\policies");
            }
            catch (Exception)
            {
            }
            // Runs after a failure too, so the file always gets closed XML holding whatever was
            // gathered before the failure.
            this.regValues = this.regValues + "</RegistryKeys>";
            writer.Write(this.regValues);
            writer.Close();
            // Returns "reading LOCAL POLICIES" when every step finishes, or otherwise the name of
            // the step that threw.
            return stage;
        }

        /// <summary>
        /// Restores values from an exportSettings file, first deleting the recursively exported key
        /// trees so that stale values do not survive.
        /// </summary>
        public void importSettings(string regXMLFile)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, external DTDs and entities in the file are not fetched.
            document.XmlResolver = null;
            document.Load(regXMLFile);
            XmlNodeList elementsByTagName = document.GetElementsByTagName("RegistryKey");
            try
            {
                // Each delete has its own try, so a missing key or a denied delete does not stop
                // the others. Keys exported through readValues are not deleted; their values are
                // only overwritten.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Internet Explorer\Main");
            }
            catch (Exception)
            {
            }
            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Internet Explorer\New Windows");
            }
            catch (Exception)
            {
            }
            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Internet Explorer\TypedURLs");
            }
            catch (Exception)
            {
            }
            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\P3P");
            }
            catch (Exception)
            {
            }
            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap");
            }
            catch (Exception)
            {
            }
            try
            {
                // Deleting under HKEY_LOCAL_MACHINE needs more rights; if it fails, its values are
                // written over the existing tree instead.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\policies");
            }
            catch (Exception)
            {
            }
            foreach (XmlNode node in elementsByTagName)
            {
                try
                {
                    // Children are read by position: Path, ValueName, ValueType, Value. Any
                    // whitespace text between the elements would shift these indexes, and the
                    // export writes none.
                    string keyPath = node.ChildNodes[0].InnerText;
                    string name = node.ChildNodes[1].InnerText;
                    string input = node.ChildNodes[3].InnerText;
                    string valueType = node.ChildNodes[2].InnerText;
                    string subKeyPath = "";
                    Microsoft.Win32.RegistryKey subKey;
                    // key.Name starts with the root name, and "HKEY_CURRENT_USER\" is 18
                    // characters (0x12), so "HKEY_CURRENT_USER\Software\X" gives "Software\X".
                    if (keyPath.IndexOf("HKEY_CURRENT_USER") > -1)
                    {
                        subKeyPath = keyPath.Substring(0x12, keyPath.Length - 0x12);
                        subKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subKeyPath);
                    }
                    else
                    {
                        // Any other root is treated as "HKEY_LOCAL_MACHINE\", which is 19
                        // characters (0x13).
                        subKeyPath = keyPath.Substring(0x13, keyPath.Length - 0x13);
                        subKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(subKeyPath);
                    }
                    object value = null;
                    // Compared against the .NET type names that the export wrote from GetType().
                    if (valueType.Equals("System.Int16"))
                    {
                        value = Convert.ToInt16(input);
                    }
                    else if (valueType.Equals("System.Int32"))
                    {
                        value = Convert.ToInt32(input);
                    }
                    else if (valueType.Equals("System.String[]"))
                    {
                        // A multi-string value is exported one string a line.
                        value = input.Split('\n');
                    }
                    else if (valueType.Equals("System.Byte[]"))
                    {
                        // Two hex digits a byte, as readRegistry and readValues write them.
                        byte[] buffer = new byte[input.Length / 2];
                        // Two hex digits per byte, e.g. "0AFF" gives a 2-byte buffer {10, 255};
                        // with an odd length, the last digit is dropped.
                        for (int j = 0; j < buffer.Length; j++)
                        {
                            buffer[j] = Convert.ToByte(input.Substring(j * 2, 2), 16);
                        }
                        value = buffer;
                    }
                    else
                    {
                        value = input;
                    }
                    // SetValue picks the registry kind from the object: int becomes DWORD, string
                    // becomes String, string[] becomes MultiString and byte[] becomes Binary. A
                    // failing node is skipped by the catch below.
                    subKey.SetValue(name, value);
                    subKey.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Appends every value of the key and of all its subkeys to regValues.
        /// </summary>
        public void readRegistry(int keyType, string path)
        {
            string hexValue = "";
            Microsoft.Win32.RegistryKey key;
            string[] subKeyNames;
            try
            {
                if (keyType == 1)
                {
                    key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path);
                }
                else
                {
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                }
                // If the key does not exist, OpenSubKey returns null, this call throws, and the
                // method returns without output.
                subKeyNames = key.GetSubKeyNames();
            }
            catch (Exception)
            {
                return;
            }
            // Recursion runs before this key's own values, so descendants' elements come before
            // their parent's.
            foreach (string subKeyName in subKeyNames)
            {
                this.readRegistry(keyType, path + @"\" + subKeyName);
            }
            string[] valueNames = key.GetValueNames();
            foreach (string valueName in valueNames)
            {
                hexValue = "";
                // Binary values are compared by type name and exported as hex text, which
                // importSettings decodes.
                if (key.GetValue(valueName).GetType().ToString() == "System.Byte[]")
                {
                    byte[] bytes = (byte[]) key.GetValue(valueName);
                    foreach (byte b in bytes)
                    {
                        // Each byte is appended as two uppercase hex digits through ToString("X2"),
                        // e.g. 0x0A gives "0A" and 0xFF gives "FF".
                        hexValue = hexValue + b.ToString("X2");
                    }
                    // The value sits in CDATA so characters such as < and & need no escaping;
                    // Path and ValueName are escaped, and ValueType is a type name.
                    this.regValues = string.Concat(new object[] { this.regValues, "\n<RegistryKey><Path>", SecurityElement.Escape(key.Name), "</Path><ValueName>", SecurityElement.Escape(valueName), "</ValueName><ValueType>", key.GetValue(valueName).GetType(), "</ValueType><Value><![CDATA[", hexValue.Trim(), "]]></Value></RegistryKey>" });
                }
                else
                {
                    // Other values go through valueText; Trim removes leading and trailing
                    // whitespace from the exported text.
                    this.regValues = string.Concat(new object[] { this.regValues, "\n<RegistryKey><Path>", SecurityElement.Escape(key.Name), "</Path><ValueName>", SecurityElement.Escape(valueName), "</ValueName><ValueType>", key.GetValue(valueName).GetType(), "</ValueType><Value><![CDATA[", valueText(key.GetValue(valueName)).Trim(), "]]></Value></RegistryKey>" });
                }
            }
            // Subkeys are closed inside their own recursive calls, so each call closes only the
            // key it opened.
            key.Close();
        }

        /// <summary>
        /// The text a value is exported as: a multi-string value one string a line.
        /// </summary>
        private static string valueText(object value)
        {
            string[] strings = value as string[];
            return strings != null ? string.Join("\n", strings) : value.ToString();
        }

        /// <summary>
        /// Like readRegistry, but appends only the named key's own values and does not descend into
        /// subkeys.
        /// </summary>
        public void readValues(int keyType, string keyName)
        {
            Microsoft.Win32.RegistryKey key;
            string hexValue = "";
            string[] valueNames;
            try
            {
                if (keyType == 1)
                {
                    key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName);
                }
                else
                {
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);
                }
                // A missing key gives a null here, which makes the method return without output.
                valueNames = key.GetValueNames();
            }
            catch (Exception)
            {
                return;
            }
            foreach (string valueName in valueNames)
            {
                hexValue = "";
                if (key.GetValue(valueName).GetType().ToString() == "System.Byte[]")
                {
                    byte[] bytes = (byte[]) key.GetValue(valueName);
                    foreach (byte b in bytes)
                    {
                        hexValue = hexValue + b.ToString("X2");
                    }
                    this.regValues = string.Concat(new object[] { this.regValues, "\n<RegistryKey><Path>", SecurityElement.Escape(key.Name), "</Path><ValueName>", SecurityElement.Escape(valueName), "</ValueName><ValueType>", key.GetValue(valueName).GetType(), "</ValueType><Value><![CDATA[", hexValue.Trim(), "]]></Value></RegistryKey>" });
                }
                else
                {
                    this.regValues = string.Concat(new object[] { this.regValues, "\n<RegistryKey><Path>", SecurityElement.Escape(key.Name), "</Path><ValueName>", SecurityElement.Escape(valueName), "</ValueName><ValueType>", key.GetValue(valueName).GetType(), "</ValueType><Value><![CDATA[", valueText(key.GetValue(valueName)).Trim(), "]]></Value></RegistryKey>" });
                }
            }
            key.Close();
        }
    }
}
