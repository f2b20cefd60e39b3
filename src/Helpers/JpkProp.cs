/*
 * Static catalogue of the supported JPK structures: each JpkType maps to a JpkProperties row
 * naming its code, variant, schema version, Excel template, default output file name and XSD, with
 * a separate table for debug types. JpkProperties builds its display text and system code from the
 * stored parts on every read, and SchemaPath lists further shared schema resources in three
 * versions. Everything is static and built at type initialisation, so lookups need no setup.
 */
using System;
using System.Collections.Generic;

namespace JPK.Helpers
{
    /// <summary>
    /// One row of the catalogue; setters are internal, so only this assembly fills it, and rows are
    /// built with object initialisers rather than a constructor.
    /// </summary>
    public class JpkProperties
    {
        internal JpkType Type { get; set; }
        /// <summary>
        /// Dotted resource-style names under JPK.Templates, one workbook per type; the debug rows
        /// point into JPK.Templates.Debug.
        /// </summary>
        internal string ExcelTempPath { get; set; }
        /// <summary>
        /// Not unique: FA, FA2 and FA3 all default to JPK_FA_1_0, and VAT and VAT2 both default to
        /// JPK_VAT_1_0.
        /// </summary>
        internal string DefaultFileName { get; set; }
        /// <summary>
        /// Built on each read from LanguageHelper.getName(ShortName) plus Code and Variant; for
        /// VAT3 it is getName("vat") followed by " JPK_VAT (wariant 3)". String concatenation
        /// treats a null part as empty text.
        /// </summary>
        public string Description { get { return LanguageHelper.getName(ShortName) + " " + Code + " (wariant " + Variant + ")"; } }
        /// <summary>
        /// Also a dotted name, under JPK.Schema; debug rows reuse the XSD of the matching regular
        /// row, e.g. VAT3Debug uses the VAT(3) v1-1 schema.
        /// </summary>
        internal string XmlSchema { get; set; }
        /// <summary>
        /// Only Code and Variant, e.g. "JPK_VAT (3)" for VAT3. VAT, V7M and V7K all give "JPK_VAT
        /// (1)", so it cannot serve as a key.
        /// </summary>
        internal string SystemCode { get { return Code + " (" + Variant + ")"; } }
        internal string Code { get; set; }
        internal string Variant { get; set; }
        /// <summary>
        /// Separate from Variant: VAT3 has Variant 3 but SchemaVersion 1-1.
        /// </summary>
        internal string SchemaVersion { get; set; }
        /// <summary>
        /// Several types share one short name (all VAT variants use "vat", all FA variants "fa"),
        /// so it groups rows rather than identifying one.
        /// </summary>
        internal string ShortName { get; set; }
    }

    internal static class JpkProp
    {
        /// <summary>
        /// Types listed here still have full rows in Values, so lookups in Values alone do not skip
        /// them.
        /// </summary>
        internal static List<JpkType> ExcludedList = new List<JpkType>() { JpkType.VAT, JpkType.VAT2, JpkType.FA };

        /// <summary>
        /// Keyed by JpkType, with each row's Type repeating its key. Indexing with a type absent
        /// from the table throws KeyNotFoundException, so debug types must be looked up in
        /// ValuesDebug.
        /// </summary>
        internal static Dictionary<JpkType, JpkProperties> Values = new Dictionary<JpkType, JpkProperties>
        {
            { JpkType.VAT3,     new JpkProperties { Type = JpkType.VAT3,     ShortName = "vat",   Code = "JPK_VAT",        Variant = "3",      SchemaVersion = "1-1",  ExcelTempPath = "JPK.Templates.VAT3.xlsx",      DefaultFileName = "JPK_VAT_1_1",        XmlSchema = "JPK.Schema.Schemat_JPK_VAT(3)_v1-1.xsd"    } },
            { JpkType.V7M,      new JpkProperties { Type = JpkType.V7M,      ShortName = "v7m",   Code = "JPK_VAT",        Variant = "1",      SchemaVersion = "1-2E", ExcelTempPath = "JPK.Templates.V7M.xlsx",       DefaultFileName = "JPK_V7M_1_0",        XmlSchema = "JPK.Schema.Schemat_JPK_V7M(1)_v1-2.xsd"    } },
            { JpkType.V7K,      new JpkProperties { Type = JpkType.V7K,      ShortName = "v7k",   Code = "JPK_VAT",        Variant = "1",      SchemaVersion = "1-2E", ExcelTempPath = "JPK.Templates.V7K.xlsx",       DefaultFileName = "JPK_V7K_1_0",        XmlSchema = "JPK.Schema.Schemat_JPK_V7K(1)_v1-2.xsd"    } },
            { JpkType.KR,       new JpkProperties { Type = JpkType.KR,       ShortName = "kr",    Code = "JPK_KR",         Variant = "1",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.KR.xlsx",        DefaultFileName = "JPK_KR_1_0",         XmlSchema = "JPK.Schema.Schemat_JPK_KR(1)_v1-0.xsd"     } },
            { JpkType.MAG,      new JpkProperties { Type = JpkType.MAG,      ShortName = "mag",   Code = "JPK_MAG",        Variant = "1",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.MAG.xlsx",       DefaultFileName = "JPK_MAG_1_0",        XmlSchema = "JPK.Schema.Schemat_JPK_MAG(1)_v1-0.xsd"    } },
            { JpkType.WB,       new JpkProperties { Type = JpkType.WB,       ShortName = "wb",    Code = "JPK_WB",         Variant = "1",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.WB.xlsx",        DefaultFileName = "JPK_WB_1_0",         XmlSchema = "JPK.Schema.Schemat_JPK_WB(1)_v1-0.xsd"     } },
            { JpkType.FA,       new JpkProperties { Type = JpkType.FA,       ShortName = "fa",    Code = "JPK_FA",         Variant = "1",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.FA.xlsx",        DefaultFileName = "JPK_FA_1_0",         XmlSchema = "JPK.Schema.Schemat_JPK_FA(1)_v1-0.xsd"     } },
            { JpkType.FA2,      new JpkProperties { Type = JpkType.FA2,      ShortName = "fa",    Code = "JPK_FA",         Variant = "2",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.FA2.xlsx",       DefaultFileName = "JPK_FA_1_0",         XmlSchema = "JPK.Schema.Schemat_JPK_FA(2)_v1-0.xsd"     } },
            { JpkType.FA3,      new JpkProperties { Type = JpkType.FA3,      ShortName = "fa",    Code = "JPK_FA",         Variant = "3",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.FA3.xlsx",       DefaultFileName = "JPK_FA_1_0",         XmlSchema = "JPK.Schema.Schemat_JPK_FA(3)_v1-0.xsd"     } },
            { JpkType.PKPIR2,   new JpkProperties { Type = JpkType.PKPIR2,   ShortName = "pkpir", Code = "JPK_PKPIR",      Variant = "2",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.PKPIR.xlsx",     DefaultFileName = "JPK_PKPIR_1_0",      XmlSchema = "JPK.Schema.Schemat_JPK_PKPIR(2)_v1-0.xsd"  } },
            { JpkType.EWP,      new JpkProperties { Type = JpkType.EWP,      ShortName = "ewp",   Code = "JPK_EWP",        Variant = "1",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.EWP.xlsx",       DefaultFileName = "JPK_EWP_1_0",        XmlSchema = "JPK.Schema.Schemat_JPK_EWP_v1-0.xsd"       } },
            { JpkType.VAT,      new JpkProperties { Type = JpkType.VAT,      ShortName = "vat",   Code = "JPK_VAT",        Variant = "1",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.VAT.xlsx",       DefaultFileName = "JPK_VAT_1_0",        XmlSchema = "JPK.Schema.Schemat_JPK_VAT(1)_v1-0.xsd"    } },
            { JpkType.VAT2,     new JpkProperties { Type = JpkType.VAT2,     ShortName = "vat",   Code = "JPK_VAT",        Variant = "2",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.VAT2.xlsx",      DefaultFileName = "JPK_VAT_1_0",        XmlSchema = "JPK.Schema.Schemat_JPK_VAT(2)_v1-0.xsd"    } }
        };

        /// <summary>
        /// Debug rows use codes ending in _DEBUG and templates under JPK.Templates.Debug, while
        /// ShortName, Variant and XSD match the corresponding regular row, so Description reads
        /// like the regular one apart from the code.
        /// </summary>
        internal static Dictionary<JpkType, JpkProperties> ValuesDebug = new Dictionary<JpkType, JpkProperties>
        {
            { JpkType.FADebug,  new JpkProperties { Type = JpkType.FADebug,  ShortName ="fa",    Code = "JPK_FA_DEBUG",   Variant = "1",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.Debug.FADebug.xlsx",     DefaultFileName = "JPK_FA_DEBUG_1_0",   XmlSchema = "JPK.Schema.Schemat_JPK_FA(1)_v1-0.xsd"    } },
            { JpkType.VATDebug, new JpkProperties { Type = JpkType.VATDebug, ShortName ="vat",   Code = "JPK_VAT_DEBUG",  Variant = "1",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.Debug.VATDebug.xlsx",    DefaultFileName = "JPK_VAT_Debug_1_0",  XmlSchema = "JPK.Schema.Schemat_JPK_VAT(1)_v1-0.xsd"    } },
            { JpkType.VAT2Debug,new JpkProperties { Type = JpkType.VAT2Debug,ShortName ="vat",   Code = "JPK_VAT_DEBUG",  Variant = "2",      SchemaVersion = "1-0",  ExcelTempPath = "JPK.Templates.Debug.VAT2Debug.xlsx",   DefaultFileName = "JPK_VAT_Debug_1_0",  XmlSchema = "JPK.Schema.Schemat_JPK_VAT(2)_v1-0.xsd"    } },
            { JpkType.VAT3Debug,new JpkProperties { Type = JpkType.VAT3Debug,ShortName ="vat",   Code = "JPK_VAT_DEBUG",  Variant = "3",      SchemaVersion = "1-1",  ExcelTempPath = "JPK.Templates.Debug.VAT3Debug.xlsx",   DefaultFileName = "JPK_VAT_Debug_1_1",  XmlSchema = "JPK.Schema.Schemat_JPK_VAT(3)_v1-1.xsd"    } },
            { JpkType.V7MDebug, new JpkProperties { Type = JpkType.V7M,      ShortName ="v7m",   Code = "JPK_VAT_DEBUG",  Variant = "1",      SchemaVersion = "1-2E", ExcelTempPath = "JPK.Templates.Debug.V7MDebug.xlsx",    DefaultFileName = "JPK_V7M_1_0",        XmlSchema = "JPK.Schema.Schemat_JPK_V7M(1)_v1-2.xsd"    } }
        };
        
    }

    /// <summary>
    /// Names of shared schema resources in three sets. Unsuffixed fields point at v4-0E files, plus
    /// KodyCechKrajow v3-0E and KodyKrajow v4-1E. Fields ending in 5 point at v5-0E files, and
    /// those ending in 6 at v6-0E files.
    /// </summary>
    static internal class SchemaPath
    {
        internal static string StrukturyDanych = "JPK.Schema.StrukturyDanych_v4-0E.xsd";
        /// <summary>
        /// The only entry with no 5 or 6 counterpart.
        /// </summary>
        internal static string KodyCachKrajow = "JPK.Schema.KodyCechKrajow_v3-0E.xsd";
        internal static string KodyKrajow = "JPK.Schema.KodyKrajow_v4-1E.xsd";
        internal static string KodyUrzedowSkarbowych = "JPK.Schema.KodyUrzedowSkarbowych_v4-0E.xsd";
        internal static string ElementarneTypyDanych = "JPK.Schema.ElementarneTypyDanych_v4-0E.xsd";
        internal static string StrukturyDanych5 = "JPK.Schema.StrukturyDanych_v5-0E.xsd";
        internal static string KodyKrajow5 = "JPK.Schema.KodyKrajow_v5-0E.xsd";
        internal static string KodyUrzedowSkarbowych5 = "JPK.Schema.KodyUrzedowSkarbowych_v5-0E.xsd";
        internal static string ElementarneTypyDanych5 = "JPK.Schema.ElementarneTypyDanych_v5-0E.xsd";
        internal static string StrukturyDanych6 = "JPK.Schema.StrukturyDanych_v6-0E.xsd";
        internal static string KodyKrajow6 = "JPK.Schema.KodyKrajow_v6-0E.xsd";
        internal static string KodyUrzedowSkarbowych6 = "JPK.Schema.KodyUrzedowSkarbowych_v6-0E.xsd";
        internal static string ElementarneTypyDanych6 = "JPK.Schema.ElementarneTypyDanych_v6-0E.xsd";
    }
}
