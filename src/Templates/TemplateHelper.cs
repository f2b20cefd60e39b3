/*
 * Copies an embedded resource into a new temporary file and opens it with EPPlus as an
 * ExcelPackage. The fileName field remembers that file, so the next OpenTemplate or a
 * DeleteTempFile call can remove it.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace JPK.Templates
{
    public class TemplateHelper
    {
        string fileName;
        internal ExcelPackage OpenTemplate(string resourceName)
        {
            if (fileName != "")
            {
                DeleteTempFile();
            }

            fileName = Path.GetTempFileName();

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    stream.CopyTo(fileStream);
                }
            }

            // The package is opened on the temporary copy rather than on the resource stream,
            // which the using blocks have already closed.
            return new ExcelPackage(new FileInfo(fileName));
        }

        internal void DeleteTempFile()
        {
            try
            {
                // Any exception here is swallowed and fileName keeps its path, so a later call
                // tries the same file again.
                File.Delete(fileName);
                fileName = "";
            }
            catch
            {
            }
        }
    }
}
