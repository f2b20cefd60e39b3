/*
 * Keeps a list of recently used files as XML-serialized RecentFileModel entries in a config
 * folder. Every change reloads the whole list with GetData, edits it in memory and writes it back
 * with SaveData, so the file on disk is the only shared state. A missing file triggers a one-time
 * copy from an older location in the application directory. Read and write errors are swallowed: a
 * failed read gives an empty list, and a failed write leaves the change unsaved.
 */
using JPK.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace JPK.Helpers
{
    public class RecentFileList
    {
        /// <summary>
        /// Tries the documents folder first, then the 32-bit program files folder, then a config
        /// folder next to the assembly. The directory is created on any access if it is absent.
        /// </summary>
        private string path
        {
            get
            {
                var dir = "";
                if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != null)
                    dir = System.IO.Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GaldeVo\config\");
                else if (Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) != null)
                    dir = System.IO.Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\GaldeVo\config\");
                else
                    dir = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\config\");
                if (!System.IO.Directory.Exists(dir)) { System.IO.Directory.CreateDirectory(dir); }
                return dir + @"\ostatniePliki.xml";
            }
        }

        /// <summary>
        /// Entries are grouped by NIP and extension, and the list keeps insertion order, with the
        /// newest entry at the end. If the path is already in the group, every entry with that path
        /// and NIP is removed, whatever its extension, and the new entry is added at the end.
        /// Otherwise, a full group first drops its first, oldest entry. Example: with a limit of 5
        /// and 5 entries already there, a new path removes the first one and the group stays at 5.
        /// </summary>
        internal void AddFile(string path, string nip, string extension)
        {
            List<RecentFileModel> recent = GetData();
            RecentFileModel sesja = new RecentFileModel { Nip = nip, Extension = extension, Path = path };
            List<RecentFileModel> recentList = recent.Where(w => w.Nip == nip && w.Extension == extension).ToList();
            if (recentList.Where(w => w.Path == path).Count() > 0)
                recent.RemoveAll(w => w.Path == path && w.Nip == nip);
            else if (recentList.Count >= AppConfig.MaxNumberOfFiles)
                recent.Remove(recentList.First());
            recent.Add(sesja);
            SaveData(recent);
        }

        internal void RemoveFile(string path, string nip, string extension)
        {
            List<RecentFileModel> recent = GetData();
            recent.RemoveAll(w => w.Path == path && w.Nip == nip);
            SaveData(recent);
        }

        internal void SaveData(List<RecentFileModel> values)
        {
            try
            {
                // FileMode.Create truncates an existing file, so the list passed in replaces the
                // stored one completely; errors are ignored and nothing is reported.
                using (var fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create))
                {
                    var serializer = new XmlSerializer(typeof(List<RecentFileModel>));
                    serializer.Serialize(fileStream, values);
                }
            }
            catch (Exception)
            {
            }
        }

        internal List<RecentFileModel> GetData(string nip, string extension)
        {
            return GetData().Where(w => w.Nip == nip && w.Extension == extension).ToList();
        }

        internal List<RecentFileModel> GetData()
        {
            // Migration is tried only when the file is absent; a failed read still yields an empty
            // list instead of an exception.
            if (!System.IO.File.Exists(path))
                RewriteOldFile();
            try
            {
                using (var fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open))
                {
                    var serializer = new XmlSerializer(typeof(List<RecentFileModel>));
                    return (serializer.Deserialize(fileStream) as List<RecentFileModel>);
                }
            }
            catch (Exception)
            {
            }
            return new List<RecentFileModel>();
        }

        //-----metoda do jednoroazowej przepisania starej wersji pliku -------

        private void RewriteOldFile()
        {
            // Copies the old list into the new location once. If the old file is missing or
            // unreadable, no new file is created, and GetData then returns an empty list.
            if (!System.IO.File.Exists(path))
            {
                var pathOld = AppDomain.CurrentDomain.BaseDirectory + @"\ostatniePliki.xml";
                if (System.IO.File.Exists(pathOld))
                {
                    try
                    {
                        List<RecentFileModel> values = new List<RecentFileModel>();
                        using (var fileStream = new System.IO.FileStream(pathOld, System.IO.FileMode.Open))
                        {
                            var serializer = new XmlSerializer(typeof(List<RecentFileModel>));
                            values = (serializer.Deserialize(fileStream) as List<RecentFileModel>);
                        }
                        using (var fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create))
                        {
                            var serializer = new XmlSerializer(typeof(List<RecentFileModel>));
                            serializer.Serialize(fileStream, values);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
