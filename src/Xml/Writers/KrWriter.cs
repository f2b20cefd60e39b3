/*
 * Turns a KR model into an indented XML file at the inherited xmlTempPath. The output has a JPK
 * root in its own namespace, a header and subject block built the same way as in FaWriter, then
 * one ZOiS element per account, the Dziennik entries with their control block, and the KontoZapis
 * postings with theirs. setModel must supply a KrModel before Write runs, since Write reads the
 * model field without checks. The output order matches the statement order.
 */
using System.Xml;

using JPK.Models;
using JPK.Models.KR;

namespace JPK.Xml.Writers
{
	public class KrWriter : Writer
	{
		/// <summary>
		/// Holds null until setModel runs; every section of Write reads from it.
		/// </summary>
		private KrModel model;

		/// <summary>
		/// Only stores the path in the inherited xlsxPath field.
		/// </summary>
		public KrWriter(string xlsxPath)
		{
			this.xlsxPath = xlsxPath;
		}

		/// <summary>
		/// Throws InvalidCastException for any Model that is not a KrModel, so passing an FA model
		/// fails here instead of during writing.
		/// </summary>
		internal override void setModel(Model model)
		{
			this.model = (KrModel)model;
		}

		/// <summary>
		/// Creates or overwrites the file at xmlTempPath. The using block disposes the writer even
		/// when a model property throws, which may leave a truncated file.
		/// </summary>
		protected override void Write()
		{
			XmlWriterSettings settings = new XmlWriterSettings()
			{
				Indent = true
			};

			using (XmlWriter writer = XmlWriter.Create(xmlTempPath, settings))
			{
				writer.WriteStartDocument();
				// This root namespace becomes the default namespace for every child written below
				// without a namespace argument, including ZOiS, Dziennik and KontoZapis.
				writer.WriteStartElement("JPK", "http://jpk.mf.gov.pl/wzor/2016/03/09/03091/");
				writer.WriteStartElement("Naglowek");
				// The attributes are written before WriteValue, because attributes cannot follow
				// element content.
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
				writer.WriteEndElement();
				writer.WriteStartElement("Podmiot1");
				writer.WriteStartElement("IdentyfikatorPodmiotu");
				// These subject fields use the namespace-taking overload, so they sit in a second
				// namespace, not the root's default one.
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
				// NrLokalu is written through the inherited XmlForest helper instead of a direct
				// call.
				XmlForest(writer, "NrLokalu", model.Podmiot.NrLokalu,
					"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/");
				writer.WriteElementString("Miejscowosc", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Miejscowosc);
				writer.WriteElementString("KodPocztowy", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.KodPocztowy);
				writer.WriteElementString("Poczta", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Poczta);
				writer.WriteEndElement();
				writer.WriteEndElement();
				// One ZOiS element with typ="G" per account entry; an empty list writes none, and
				// nothing checks the list against any control totals.
				foreach (ZoisItem item in model.Zois)
				{
					writer.WriteStartElement("ZOiS");
					writer.WriteAttributeString("typ", "G");
					writer.WriteElementString("KodKonta", item.KodKonta);
					writer.WriteElementString("OpisKonta", item.OpisKonta);
					writer.WriteElementString("TypKonta", item.TypKonta);
					writer.WriteElementString("KodZespolu", item.KodZespolu);
					writer.WriteElementString("OpisZespolu", item.OpisZespolu);
					writer.WriteElementString("KodKategorii", item.KodKategorii);
					writer.WriteElementString("OpisKategorii", item.OpisKategorii);
					// The trailing true selects a WriteElementString that XmlWriter itself does
					// not define, unlike the plain calls for the surrounding fields.
					writer.WriteElementString("KodPodkategorii", item.KodPodkategorii, true);
					writer.WriteElementString("OpisPodkategorii", item.OpisPodkategorii, true);
					writer.WriteElementString("BilansOtwarciaWinien", item.BilansOtwarciaWinien);
					writer.WriteElementString("BilansOtwarciaMa", item.BilansOtwarciaMa);
					writer.WriteElementString("ObrotyWinien", item.ObrotyWinien);
					writer.WriteElementString("ObrotyMa", item.ObrotyMa);
					writer.WriteElementString("ObrotyWinienNarast", item.ObrotyWinienNarast);
					writer.WriteElementString("ObrotyMaNarast", item.ObrotyMaNarast);
					writer.WriteElementString("SaldoWinien", item.SaldoWinien);
					writer.WriteElementString("SaldoMa", item.SaldoMa);
					writer.WriteEndElement();
				}
				// Journal entries follow all ZOiS elements, and DziennikCtrl is written after the
				// loop even when the list is empty.
				foreach (DziennikItem item in model.Dziennik)
				{
					writer.WriteStartElement("Dziennik");
					writer.WriteAttributeString("typ", "G");
					writer.WriteElementString("LpZapisuDziennika", item.LpZapisuDziennika);
					writer.WriteElementString("NrZapisuDziennika", item.NrZapisuDziennika);
					writer.WriteElementString("OpisDziennika", item.OpisDziennika);
					writer.WriteElementString("NrDowoduKsiegowego", item.NrDowoduKsiegowego);
					writer.WriteElementString("RodzajDowodu", item.RodzajDowodu);
					writer.WriteElementString("DataOperacji", item.DataOperacji);
					writer.WriteElementString("DataDowodu", item.DataDowodu);
					writer.WriteElementString("DataKsiegowania", item.DataKsiegowania);
					writer.WriteElementString("KodOperatora", item.KodOperatora);
					writer.WriteElementString("OpisOperacji", item.OpisOperacji);
					writer.WriteElementString("DziennikKwotaOperacji", item.DziennikKwotaOperacji);
					writer.WriteEndElement();
				}
				// The row count and amount sum are taken from the model as given, not counted or
				// summed from the Dziennik elements just written.
				writer.WriteStartElement("DziennikCtrl");
				writer.WriteElementString("LiczbaWierszyDziennika", model.DziennikCtrl.LiczbaWierszyDziennika);
				writer.WriteElementString("SumaKwotOperacji", model.DziennikCtrl.SumaKwotOperacji);
				writer.WriteEndElement();
				// Each posting pairs a debit side with a credit side in one KontoZapis element
				// with typ="G".
				foreach (KontoZapisItem item in model.KontoZapis)
				{
					writer.WriteStartElement("KontoZapis");
					writer.WriteAttributeString("typ", "G");
					writer.WriteElementString("LpZapisu", item.LpZapisu);
					writer.WriteElementString("NrZapisu", item.NrZapisu);
					writer.WriteElementString("KodKontaWinien", item.KodKontaWinien);
					writer.WriteElementString("KwotaWinien", item.KwotaWinien);
					// The foreign-currency amount, currency code and description of each side use
					// the flagged overload, while the account code and base amount use plain
					// calls.
					writer.WriteElementString("KwotaWinienWaluta", item.KwotaWinienWaluta, true);
					writer.WriteElementString("KodWalutyWinien", item.KodWalutyWinien, true);
					writer.WriteElementString("OpisZapisuWinien", item.OpisZapisuWinien, true);
					writer.WriteElementString("KodKontaMa", item.KodKontaMa);
					writer.WriteElementString("KwotaMa", item.KwotaMa);
					writer.WriteElementString("KwotaMaWaluta", item.KwotaMaWaluta, true);
					writer.WriteElementString("KodWalutyMa", item.KodWalutyMa, true);
					writer.WriteElementString("OpisZapisuMa", item.OpisZapisuMa, true);
					writer.WriteEndElement();
				}
				// The element name written here differs from the model property it reads, so keep
				// the literal string unchanged when renaming either one. The totals come from the
				// model, not from the loop.
				writer.WriteStartElement("KontoZapisCtrl");
				writer.WriteElementString("LiczbaWierszyKontoZapisj", model.KontoZapisCtrl.LiczbaWierszyKontoZapis);
				writer.WriteElementString("SumaWinien", model.KontoZapisCtrl.SumaWinien);
				writer.WriteElementString("SumaMa", model.KontoZapisCtrl.SumaMa);
				writer.WriteEndElement();
				// Closes the JPK root before the document ends and the writer is disposed.
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}
	}
}
