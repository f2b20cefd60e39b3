using System.IO;
using System.Reflection;

namespace JPK.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Metoda do uzyskania nazwy pliku do eksportu .xml
        /// </summary>
        /// <param name="path">Scieżka do katalogu w ktrym zapisujemy plik</param>
        /// <param name="fileName">Nazwa pliku</param>
        /// <returns>Defaultowa nazwa .xml</returns>
        internal static string GetDefaultXmlName(string path, string fileName)
        {
            int i = 1;
            // Never overwrites: "name.xml" if free, else the first free "name (n).xml" from n = 1.
            // With "name.xml" and "name (1).xml" present, "name (2).xml" is returned.
            if (!File.Exists(Path.Combine(path, string.Format("{0}.xml", fileName))))
                return string.Format("{0}.xml", fileName);

            while (File.Exists(Path.Combine(path, string.Format("{0} ({1}).xml", fileName, i))))
                i++;
            return string.Format("{0} ({1}).xml", fileName, i);
        }

        internal static string GetDefaultExcelName(string path, string fileName)
        {
            // Same numbering rule as GetDefaultXmlName, for .xlsx files.
            int i = 1;
            if (!File.Exists(Path.Combine(path, string.Format("{0}.xlsx", fileName))))
                return string.Format("{0}.xlsx", fileName);

            while (File.Exists(Path.Combine(path, string.Format("{0} ({1}).xlsx", fileName, i))))
                i++;
            return string.Format("{0} ({1}).xlsx", fileName, i);
        }

        /// <summary>
        /// Metoda do zapisu schematu jpk do pliku tymczasowego
        /// </summary>
        /// <param name="schemaName">Nazwa schematu</param>
        internal static void OpenSchema(string schemaName)
        {
            // GetTempFileName creates an empty file; FileMode.Create then overwrites it with the
            // embedded schema copied from the "Excel.JPK.Schema." resource prefix.
            string tempFilePath = Path.GetTempFileName();
            var assembly = Assembly.GetExecutingAssembly();

            using (Stream resource = assembly.GetManifestResourceStream("Excel.JPK.Schema." + schemaName))
                using (var file = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
                    resource.CopyTo(file);
        }
    }
}
