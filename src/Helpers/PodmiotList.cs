/*
 * Stores company records (PodmiotModel), keyed by NIP, as one XML-serialized list in a config
 * folder. Reads go through GetData, which first copies a legacy file from the application base
 * directory when the new file is absent. Saving one record reads the whole list, replaces the
 * entry with the same NIP, and rewrites the file.
 */
using JPK.App.Creator;
using JPK.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;

namespace JPK.Helpers
{
    public class PodmiotList
    {
        /// <summary>
        /// The folder is taken from the Documents folder, else the 32-bit Program Files folder,
        /// else a config folder beside the executing assembly. Reading this property creates the
        /// folder if it is missing, so even a read has that side effect.
        /// </summary>
        private string path
        {
            get
            {
                string path = "";
                if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != null)
                    path = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GaldeVo\config\"); 
                 else if(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) != null)
                    path = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\GaldeVo\config\"); 
                else
                    path = Path.GetFullPath(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\config\");
                
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path + "\\podmioty.xml"; 
            }
        }
        internal void SaveData(List<PodmiotModel> values)
        {
            // FileMode.Create truncates any existing file, so afterwards the file holds exactly
            // the list passed in.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                XmlSerializer xSer = new XmlSerializer(typeof(List<PodmiotModel>));
                xSer.Serialize(fs, values);
            }
        }

        public List<string> GetNames()
        {
            // The names come from the loaded client configuration, not from the XML file.
            return AppConfig.Client.NipList;
        }

        internal List<PodmiotModel> GetData()
        {
            if(!File.Exists(path))
                RewriteOldFile();

            // Any failure here, including malformed XML or a file still missing after a failed
            // migration, gives an empty list. A SaveData(PodmiotModel) that follows then writes a
            // file holding only that one record.
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open))
                {
                    XmlSerializer xSer = new XmlSerializer(typeof(List<PodmiotModel>));
                    return xSer.Deserialize(fs) as List<PodmiotModel>;
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
            return new List<PodmiotModel>();
        }

        private void RewriteOldFile()
        {
            if (!File.Exists(path))
            {
                string oldPath = AppDomain.CurrentDomain.BaseDirectory + "\\podmioty.xml";
                if (File.Exists(oldPath))
                {
                    // Migration errors are ignored. GetData then opens a file that may not exist
                    // and falls into its empty-list path.
                    try
                    {
                        List<PodmiotModel> content = new List<PodmiotModel>();
                        using (FileStream fs = new FileStream(oldPath, FileMode.Open))
                        {
                            XmlSerializer xSer = new XmlSerializer(typeof(List<PodmiotModel>));
                            content = xSer.Deserialize(fs) as List<PodmiotModel>;
                        }

                        using (FileStream fs = new FileStream(path, FileMode.Create))
                        {
                            XmlSerializer xSer = new XmlSerializer(typeof(List<PodmiotModel>));
                            xSer.Serialize(fs, content);
                        }
                    }
                    catch (Exception)
                    { 
                        
                    }
                }
            }
        }

        internal PodmiotModel GetData(string nip)
        {
            // An unknown NIP gives a new model carrying only that NIP, so this method never
            // returns null.
            var res = GetData().Where(w => w.NIP == nip).FirstOrDefault();
            if (res == null)
            {
                res = new PodmiotModel();
                res.NIP = nip;
            }
            return res;
        }

        public void SaveData(PodmiotModel values)
        {
            List<PodmiotModel> data = GetData();
            // When nothing matches, Remove(null) does nothing. Only the first record with that NIP
            // is removed, and the updated record is appended at the end of the list.
            data.Remove(data.Where(w => w.NIP == values.NIP).FirstOrDefault());
            data.Add(values);

            SaveData(data);
        }

        
    }
}
