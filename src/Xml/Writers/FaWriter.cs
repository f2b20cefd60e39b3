/*
 * Turns an FA model into an indented XML file at the inherited xmlTempPath. The file has a JPK
 * root holding a header, the subject's identity and address, one Faktura element per invoice, a
 * control block, tax rates, one FakturaWiersz element per invoice line, and a final line control
 * block. setModel must supply the model before Write runs, because Write reads the model field
 * throughout without a null check. Everything is written in one forward pass, so the document
 * order is exactly the order of statements in Write.
 */
using System.Xml;

using JPK.Models;
using JPK.Models.FA;

namespace JPK.Xml.Writers
{
	public class FaWriter : Writer
	{
		/// <summary>
		/// Holds null until setModel assigns it; Write dereferences it on almost every line, so
		/// calling Write first fails with a NullReferenceException.
		/// </summary>
		private FaModel model;

		/// <summary>
		/// Only stores the given path in the inherited xlsxPath field; no model is loaded or
		/// checked here.
		/// </summary>
		public FaWriter(string xlsxPath)
		{
			this.xlsxPath = xlsxPath;
		}

		/// <summary>
		/// The cast throws InvalidCastException for any Model that is not an FaModel, so a wrong
		/// model type fails here rather than partway through writing.
		/// </summary>
		internal override void setModel(Model model)
		{
			this.model = (FaModel)model;
		}

		/// <summary>
		/// XmlWriter.Create creates or overwrites the file at xmlTempPath. The using block disposes
		/// the writer even if a model property throws midway, which can leave a partial document on
		/// disk.
		/// </summary>
		protected override void Write()
		{
			// Only Indent is set, so encoding and the other output options keep the XmlWriter
			// defaults.
			XmlWriterSettings settings = new XmlWriterSettings()
			{
				Indent = true
			};

			using (XmlWriter writer = XmlWriter.Create(xmlTempPath, settings))
			{
				writer.WriteStartDocument();
				// Declares the root's namespace as the default namespace, so child elements
				// written below without a namespace argument inherit it.
				writer.WriteStartElement("JPK", "http://jpk.mf.gov.pl/wzor/2016/03/09/03095/");
				writer.WriteStartElement("Naglowek");
				// KodFormularza carries two attributes plus text, so it is built from start,
				// attribute, value and end calls. The attributes must come before WriteValue,
				// because once content is written no more attributes can be added.
				writer.WriteStartElement("KodFormularza");
				writer.WriteAttributeString("kodSystemowy", model.Naglowek.KodFormularza.KodSystemowy);
				writer.WriteAttributeString("wersjaSchemy", model.Naglowek.KodFormularza.WersjaSchemy);
				writer.WriteValue(model.Naglowek.KodFormularza.Value);
				writer.WriteEndElement();
				writer.WriteElementString("WariantFormularza", model.Naglowek.WariantFormularza);
				writer.WriteElementString("CelZlozenia", model.Naglowek.CelZlozenia);
				writer.WriteElementString("DataWytworzeniaJPK", model.Naglowek.DataWytworzeniaJPK);
				writer.WriteElementString("DataOd", model.Naglowek.DataOd);
				writer.WriteElementString("DataDo", model.Naglowek.DataDo);
				writer.WriteElementString("DomyslnyKodWaluty", model.Naglowek.DomyslnyKodWaluty);
				writer.WriteElementString("KodUrzedu", model.Naglowek.KodUrzedu);
				// Closes Naglowek; the subject block that follows is a sibling under the root.
				writer.WriteEndElement();
				writer.WriteStartElement("Podmiot1");
				writer.WriteStartElement("IdentyfikatorPodmiotu");
				// The identity and address fields use the namespace-taking WriteElementString,
				// which places them in a second namespace instead of the root's default one used
				// by the header and invoice elements.
				writer.WriteElementString("NIP", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.NIP);
				writer.WriteElementString("PelnaNazwa", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.PelnaNazwa);
				writer.WriteElementString("REGON", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.REGON);
				writer.WriteEndElement();
				writer.WriteStartElement("AdresPodmiotu");
				writer.WriteElementString("KodKraju", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.KodKraju);
				writer.WriteElementString("Wojewodztwo", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Wojewodztwo);
				writer.WriteElementString("Powiat", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Powiat);
				writer.WriteElementString("Gmina", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Gmina);
				writer.WriteElementString("Ulica", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Ulica);
				writer.WriteElementString("NrDomu", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.NrDomu);
				// NrLokalu goes through the inherited XmlForest helper with the same namespace,
				// rather than a direct WriteElementString call like its neighbours.
				XmlForest(writer, "NrLokalu", model.Podmiot.NrLokalu,
					"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/");
				writer.WriteElementString("Miejscowosc", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Miejscowosc);
				writer.WriteElementString("KodPocztowy", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.KodPocztowy);
				writer.WriteElementString("Poczta", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Poczta);
				writer.WriteEndElement();
				// Two end calls in a row close AdresPodmiotu first and then Podmiot1.
				writer.WriteEndElement();
				// Each invoice becomes one Faktura element with the fixed attribute typ="G". An
				// empty collection writes no Faktura elements, but FakturaCtrl is still written
				// after the loop.
				foreach (FakturaItem item in model.Faktura)
				{
					writer.WriteStartElement("Faktura");
					writer.WriteAttributeString("typ", "G");
					writer.WriteElementString("P_1", item.P_1);
					writer.WriteElementString("P_2A", item.P_2A);
					// XmlWriter has no WriteElementString overload taking a trailing bool or
					// several name/value pairs, so these calls resolve to other methods, unlike
					// the plain two-argument calls around them.
					writer.WriteElementString("P_3A", item.P_3A, true);
					writer.WriteElementString("P_3B", item.P_3B, true);
					writer.WriteElementString("P_3C", item.P_3C);
					writer.WriteElementString("P_3D", item.P_3D);
					writer.WriteElementString("P_4A", item.P_4A, true);
					writer.WriteElementString("P_4B", item.P_4B, true);
					writer.WriteElementString("P_5A", item.P_5A, true);
					writer.WriteElementString("P_5B", item.P_5B, true);
					writer.WriteElementString("P_6", item.P_6, true);
					// P_13_n and its matching P_14_n are passed together in one call, so moving
					// one of them means moving the whole call.
					writer.WriteElementString("P_13_1", item.P_13_1, "P_14_1", item.P_14_1, true);
					writer.WriteElementString("P_13_2", item.P_13_2, "P_14_2", item.P_14_2, true);
					writer.WriteElementString("P_13_3", item.P_13_3, "P_14_3", item.P_14_3, true);
					writer.WriteElementString("P_13_4", item.P_13_4, "P_14_4", item.P_14_4, true);
					writer.WriteElementString("P_13_5", item.P_13_5, "P_14_5", item.P_14_5, true);
					writer.WriteElementString("P_13_6", item.P_13_6, true);
					writer.WriteElementString("P_13_7", item.P_13_7, true);
					writer.WriteElementString("P_15", item.P_15);
					writer.WriteElementString("P_16", item.P_16);
					writer.WriteElementString("P_17", item.P_17);
					writer.WriteElementString("P_18", item.P_18);
					writer.WriteElementString("P_19", item.P_19);
					writer.WriteElementString("P_19A", item.P_19A);
					writer.WriteElementString("P_19B", item.P_19B);
					writer.WriteElementString("P_19C", item.P_19C);
					writer.WriteElementString("P_20", item.P_20);
					writer.WriteElementString("P_20A", item.P_20A, "P_20B", item.P_20B, true);
					writer.WriteElementString("P_21", item.P_21);
					writer.WriteElementString("P_21A", item.P_21A, "P_21B", item.P_21B, "P_21C", item.P_21C, true);
					writer.WriteElementString("P_22A", item.P_22A, true);
					writer.WriteElementString("P_22B", item.P_22B, true);
					writer.WriteElementString("P_22C", item.P_22C, true);
					writer.WriteElementString("P_23", item.P_23);
					writer.WriteElementString("P_106E_2", item.P_106E_2);
					writer.WriteElementString("P_106E_3", item.P_106E_3);
					writer.WriteElementString("P_106E_3A", item.P_106E_3A);
					writer.WriteElementString("RodzajFaktury", item.RodzajFaktury);
					// The three correction fields go through a single call with one trailing flag,
					// so they stay grouped at this spot among the invoice elements.
					writer.WriteElementString("PrzyczynaKorekty", item.PrzyczynaKorekty, "NrFaKorygowanej", item.NrFaKorygowanej,
						"OkresFaKorygowanej", item.OkresFaKorygowanej, true);
					writer.WriteElementString("ZALZaplata", item.ZALZaplata, "ZALPodatek", item.ZALPodatek, true);
					writer.WriteEndElement();
				}
				// LiczbaFaktur and WartoscFaktur are copied from the model as given. Nothing here
				// counts or sums the Faktura elements written above, so they agree only if the
				// model was built consistently.
				writer.WriteStartElement("FakturaCtrl");
				writer.WriteElementString("LiczbaFaktur", model.FakturaCtrl.LiczbaFaktur);
				writer.WriteElementString("WartoscFaktur", model.FakturaCtrl.WartoscFaktur);
				writer.WriteEndElement();
				// All five rate slots are written on every run, each as its own element, whatever
				// values the model holds.
				writer.WriteStartElement("StawkiPodatku");
				writer.WriteElementString("Stawka1", model.Stawka1);
				writer.WriteElementString("Stawka2", model.Stawka2);
				writer.WriteElementString("Stawka3", model.Stawka3);
				writer.WriteElementString("Stawka4", model.Stawka4);
				writer.WriteElementString("Stawka5", model.Stawka5);
				writer.WriteEndElement();
				// Invoice lines are written after all invoices and the rates, as siblings rather
				// than nested inside their Faktura elements, and each carries typ="G".
				foreach (FakturaWierszItem item in model.FakturaWiersz)
				{
					writer.WriteStartElement("FakturaWiersz");
					writer.WriteAttributeString("typ", "G");
					writer.WriteElementString("P_2B", item.P_2B);
					writer.WriteElementString("P_7", item.P_7, true);
					writer.WriteElementString("P_8A", item.P_8A, true);
					writer.WriteElementString("P_8B", item.P_8B, true);
					writer.WriteElementString("P_9A", item.P_9A, true);
					writer.WriteElementString("P_9B", item.P_9B, true);
					writer.WriteElementString("P_10", item.P_10, true);
					writer.WriteElementString("P_11", item.P_11, true);
					writer.WriteElementString("P_11A", item.P_11A, true);
					writer.WriteElementString("P_12", item.P_12, true);
					writer.WriteEndElement();
				}
				// As with FakturaCtrl, the line count and total come from the model, not from the
				// loop above.
				writer.WriteStartElement("FakturaWierszCtrl");
				writer.WriteElementString("LiczbaWierszyFaktur", model.FakturaWierszCtrl.LiczbaWierszyFaktur);
				writer.WriteElementString("WartoscWierszyFaktur", model.FakturaWierszCtrl.WartoscWierszyFaktur);
				writer.WriteEndElement();
				// Closes the JPK root; WriteEndDocument then ends the document, and disposal
				// flushes it to the file.
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}
	}
}
