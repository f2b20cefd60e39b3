/*
 * Handles JPK XML files in two ways: one method writes an embedded resource from the executing
 * assembly to a file path, and the other accepts or rejects a combination of JPK type, variant and
 * schema version. The two methods share no state and can be called in any order.
 */
using JPK.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace JPK.Helpers
{
    internal static class Helper
    {
        /// <summary>
        /// Tworzy plik XML z szablonu
        /// </summary>
        /// <param name="resourceName">Nazwa resource</param>
        /// <param name="path">Zapisywana ścieżka</param>
        internal static void CreateNewJPK(string resourceName, string path)
        {
            // The resource name must match a manifest resource name exactly. FileMode.Create
            // truncates any existing file at path, so its earlier content is replaced by the
            // resource bytes.
            using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))

                using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
                    resource.CopyTo(file);
        }

        /// <summary>
        /// Sprawdza czy schema XML jest poprawne
        /// </summary>
        /// <param name="type">Typ JPK</param>
        /// <param name="wariant">Wariant JPK</param>
        /// <param name="wersjaSchemy">Wersja schemy JPK</param>
        internal static bool checkIfSchemaIsValid(string type, string wariant, string wersjaSchemy)
        {
            // Matching uses exact, case-sensitive string equality, and a type with no branch here,
            // including null, falls through to false. For example, JPK_VAT with variant 3 and
            // schema 1-1 passes, while variant 3 with 1-0 does not.
            if (type == "JPK_KR")
            {
                if (wariant == "1" && wersjaSchemy == "1-0")
                    return true;
            }
            else if (type == "JPK_VAT")
            {
                if (wariant == "1" && wersjaSchemy == "1-0")
                    return true;

                // Variant 1 of JPK_VAT accepts two schema versions, 1-0 and 1-2E.
                if (wariant == "1" && wersjaSchemy == "1-2E")
                    return true;

                if (wariant == "2" && wersjaSchemy == "1-0")
                    return true;

                if (wariant == "3" && wersjaSchemy == "1-1")
                    return true;
            }
            else if (type == "JPK_VAT_DEBUG")
            {
                // The debug type accepts exactly the same four variant and schema pairs as
                // JPK_VAT.
                if (wariant == "1" && wersjaSchemy == "1-0")
                    return true;

                if (wariant == "1" && wersjaSchemy == "1-2E")
                    return true;

                if (wariant == "2" && wersjaSchemy == "1-0")
                    return true;

                if (wariant == "3" && wersjaSchemy == "1-1")
                    return true;
            }
            else if (type == "JPK_WB")
            {
                if (wariant == "1" && wersjaSchemy == "1-0")
                    return true;
            }
            else if (type == "JPK_FA")
            {
                if (wariant == "1" && wersjaSchemy == "1-0")
                    return true;

                if (wariant == "2" && wersjaSchemy == "1-0")
                    return true;

                if (wariant == "3" && wersjaSchemy == "1-0")
                    return true;
            }
            else if (type == "JPK_FA_DEBUG")
            {
                if (wariant == "1" && wersjaSchemy == "1-0")
                    return true;
            }
            else if (type == "JPK_MAG")
            {
                if (wariant == "1" && wersjaSchemy == "1-0")
                    return true;
            }
            else if (type == "JPK_PKPIR")
            {
                // Only variant 2 is accepted here, so variant 1 with 1-0 returns false.
                if (wariant == "2" && wersjaSchemy == "1-0")
                    return true;
            }
            else if (type == "JPK_EWP")
            {
                if (wariant == "1" && wersjaSchemy == "1-0")
                    return true;
            }

            // Reached when no pair matched inside a branch or the type matched no branch.
            return false;
        }
    }
}
