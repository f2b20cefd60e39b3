/*
 * Turns a V7M XML file into a V7MModel by streaming forward through the inherited reader once.
 * Read runs an outer loop that spots the start tags of Naglowek, Podmiot1, Deklaracja and
 * Ewidencja and hands each one to an inner loop. That inner loop reads up to the section's end tag
 * and copies child element text into the model by local name. Each section clears the shared
 * validationErrorMessage and validationWarningMessage fields at its start and stores the error
 * text it holds at its end. A NIP check against the client list, a demo row cap and an optional
 * buffer cutoff can stop or shorten the read.
 */
using JPK.Helpers;
using JPK.Models.V7M;
using System;
using System.Windows;
using System.Xml;



namespace JPK.Xml.Readers.Debug
{
    /// <summary>
    /// Reader subclass that fills a V7MModel. Construction selects the JpkType.V7MDebug entry of
    /// JpkProp.ValuesDebug, and Read does all of the parsing in one forward pass.
    /// </summary>
    public class V7MReader : Reader
    {

        /// <summary>
        /// Passes the V7MDebug entry looked up from JpkProp.ValuesDebug to the base constructor,
        /// together with the file path and the validate flag. No state of its own is set up here,
        /// so the inherited reader must already be usable when Read is called.
        /// </summary>
        public V7MReader(string xmlPath, Boolean validate) : base(JpkProp.ValuesDebug[JpkType.V7MDebug], xmlPath, validate)
        {
          }










        /// <summary>
        /// Builds and returns a new model on each call. The buffer value only matters inside
        /// Ewidencja, and only for non-demo clients. Zero turns the cutoff off; any positive value
        /// is compared with the outer pass counter. A NipException thrown while reading Podmiot1
        /// leaves Read without returning a model.
        /// </summary>
        public override Models.Model Read(int buffer)
        {
            // Counts passes of the outer loop, not XML nodes. Each inner loop consumes a whole
            // section inside one pass, so a full Naglowek or Deklaracja block adds only one.
            Int32 node = 0;
            JPK.Models.V7M.V7MModel Model = new Models.V7M.V7MModel();
            // Starts out true and is cleared only by the buffer cutoff inside Ewidencja. A caller
            // can therefore tell a complete read from a cut one by this flag alone.
            Model.LoadFinished = true;
      
            // Read returns false at the end of the input, which ends the loop and returns whatever
            // has been collected so far. The inner loops stop on the same condition, so a
            // truncated file still yields a partly filled model.
            while (reader.Read())
            {
                // Incremented before any section check, so the first pass sees node equal to 1.
                node++;
                // Skips whitespace, comments and processing instructions to the next content node,
                // so the section checks below see an element or end tag. The inner loops do not do
                // this; they get whitespace nodes, whose empty LocalName matches no check.
                reader.MoveToContent();


                #region Naglowek
                // Only a start tag opens the section. An end tag with the same local name is
                // passed over, because each inner loop consumes its own closing tag before
                // returning here.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Both messages are cleared so that the Error stored at this section's end
                    // holds only text collected after this point.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        // The end check runs before element dispatch on every node. The section's
                        // Error is copied at the exact moment its closing tag is reached, and the
                        // loop is left while positioned on that tag.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            Model.Naglowek.Error = validationErrorMessage;
                            break;
                        }

                        // Only start tags are dispatched. Text, whitespace and end tags read here
                        // fall through, and any element name without a case is ignored without
                        // error.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // Attributes are read while the reader still sits on the start
                                    // tag. ReadString moves it to the end tag, and GetAttribute
                                    // would then no longer return this element's attributes.
                                    Model.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    Model.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    // ReadString joins the element's text and leaves the reader on
                                    // its end tag, which the next Read steps past. An element with
                                    // no text yields an empty string.
                                    Model.Naglowek.KodFormularza.Value = reader.ReadString();
                                    break;
                                case "WariantFormularza":
                                    // Every header value is kept as the raw string from the file,
                                    // with no parsing, trimming or range check. For example, a
                                    // Miesiac of "07" is stored as "07".
                                    Model.Naglowek.WariantFormularza = reader.ReadString();
                                    break;
                                case "DataWytworzeniaJPK":
                                    Model.Naglowek.DataWytworzeniaJPK = reader.ReadString();
                                    break;
                                case "NazwaSystemu":
                                    Model.Naglowek.NazwaSystemu = reader.ReadString();
                                    break;
                                case "CelZlozenia":
                                    Model.Naglowek.CelZlozenia = reader.ReadString();
                                    break;
                                case "KodUrzedu":
                                    Model.Naglowek.KodUrzedu = reader.ReadString();
                                    break;
                                case "Rok":
                                    Model.Naglowek.Rok = reader.ReadString();
                                    break;
                                case "Miesiac":
                                    Model.Naglowek.Miesiac = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }
                #endregion
                #region Podmiot
                // Podmiot1 can hold an OsobaFizyczna block, an OsobaNiefizyczna block or both.
                // Both kinds write into the same Model.Podmiot, so when both appear, fields they
                // share such as NIP, Email and Telefon keep the values read last.
                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                {

                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    // The rola attribute is read on the Podmiot1 start tag, before the loop below
                    // moves the reader into the children.
                    Model.Podmiot.Rola = reader.GetAttribute("rola");
                    while (reader.Read())
                    {
                        // By the time Podmiot1 closes, each subject block has reset the messages
                        // at its start. The Error stored here therefore covers only text collected
                        // since the most recent reset.
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            Model.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        // This block is checked inside the Podmiot1 loop. Its own loop consumes
                        // everything up to the OsobaFizyczna end tag, then falls back to the
                        // Podmiot1 loop on that tag.
                        if (reader.LocalName.Equals("OsobaFizyczna") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("OsobaFizyczna") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // This Error is written again when Podmiot1 closes, so the
                                    // value that remains is the one stored last.
                                    Model.Podmiot.Error = validationErrorMessage;
                                    break;
                                }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "NIP":
                                            // The NIP is stored on the model before the check
                                            // below. If the check throws, the model is discarded
                                            // with it.
                                            Model.Podmiot.NIP = reader.ReadString();
                                            // Enumerable.Contains compares with the default string
                                            // equality, which is exact and case-sensitive. A value
                                            // read as "1234567890 " with a trailing space does not
                                            // match "1234567890". A demo client passes regardless
                                            // of the list.
                                            if (System.Linq.Enumerable.Contains(AppConfig.Client.NipList, Model.Podmiot.NIP) || AppConfig.Client.IsDemo)
                                            {
                                            }
                                            else
                                            {
                                                // The exception leaves Read at once, through all
                                                // enclosing loops. No further elements are read, and
                                                // the caller gets no model.
                                                throw new Models.NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                            }
                                            break;
                                        case "Email":
                                            Model.Podmiot.Email = reader.ReadString();
                                            break;
                                        case "Telefon":
                                            Model.Podmiot.Telefon = reader.ReadString();
                                            break;
                                        case "ImiePierwsze":
                                            Model.Podmiot.ImiePierwsze = reader.ReadString();
                                            break;
                                        case "Nazwisko":
                                            Model.Podmiot.Nazwisko = reader.ReadString();
                                            break;
                                        case "DataUrodzenia":
                                            Model.Podmiot.DataUrodzenia = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                        // Handled the same way as OsobaFizyczna, including the NIP rule. It reads
                        // PelnaNazwa instead of personal names, and it is checked on the same node
                        // after the OsobaFizyczna block has returned.
                        if (reader.LocalName.Equals("OsobaNiefizyczna") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("OsobaNiefizyczna") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    Model.Podmiot.Error = validationErrorMessage;
                                    break;
                                }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "NIP":
                                            // Any NIP met here goes through the same list check as
                                            // in OsobaFizyczna.
                                            Model.Podmiot.NIP = reader.ReadString();
                                            if (System.Linq.Enumerable.Contains(AppConfig.Client.NipList, Model.Podmiot.NIP) || AppConfig.Client.IsDemo)
                                            {
                                            }
                                            else
                                            {
                                                throw new Models.NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                            }
                                            break;
                                        // PelnaNazwa is stored on the same Podmiot object that
                                        // OsobaFizyczna fills with ImiePierwsze and Nazwisko.
                                        case "PelnaNazwa":
                                            Model.Podmiot.PelnaNazwa = reader.ReadString();
                                            break;
                                        case "Email":
                                            Model.Podmiot.Email = reader.ReadString();
                                            break;
                                        case "Telefon":
                                            Model.Podmiot.Telefon = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
                #region Deklaracja
                // Deklaracja may contain its own Naglowek, handled by the nested block below, next
                // to the P_ fields handled by the switch further on.
                if (reader.LocalName.Equals("Deklaracja") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // This reset is followed by a second one at the nested Naglowek start.
                    // Deklaracja.Error therefore covers only text collected since whichever reset
                    // ran last.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        // Closing Deklaracja stores the messages collected since the last reset,
                        // which may include text gathered while the nested Naglowek was read.
                        if (reader.LocalName.Equals("Deklaracja") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            Model.Deklaracja.Error = validationErrorMessage;
                            break;
                        }
                        #region Naglowek
                        // This nested header writes into the same Model.Naglowek object as the
                        // file header. Its Error at the closing tag is added to the one stored for
                        // the file header.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // Clearing here means the text appended to Model.Naglowek.Error below
                            // holds only what was gathered inside this nested header.
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // The text is appended, not assigned, with no separator. For
                                    // example, a stored "A" followed by "B" collected here gives
                                    // "AB".
                                    Model.Naglowek.Error += validationErrorMessage;
                                    break;
                                }

                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        // All four attributes are read before ReadString moves the
                                        // reader to the end tag, for the same reason as in the
                                        // file header.
                                        case "KodFormularzaDekl":
                                            Model.Naglowek.KodFormularzaDekl.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                            Model.Naglowek.KodFormularzaDekl.KodPodatku = reader.GetAttribute("kodPodatku");
                                            Model.Naglowek.KodFormularzaDekl.RodzajZobowiazania = reader.GetAttribute("rodzajZobowiazania");
                                            Model.Naglowek.KodFormularzaDekl.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                            Model.Naglowek.KodFormularzaDekl.Value = reader.ReadString();
                                            break;
                                        case "WariantFormularzaDekl":
                                            Model.Naglowek.WariantFormularzaDekl = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                        #endregion

                        // This check is reached on the same node the nested header block left off
                        // on. That node is the Naglowek end tag, so it matches no case.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                // Each P_ element sets one property of the same name as a raw
                                // string. A repeated element overwrites the earlier value, and an
                                // absent one leaves whatever V7MModel set up.
                                case "P_10":
                                    Model.Deklaracja.P_10 = reader.ReadString();
                                    break;
                                case "P_11":
                                    Model.Deklaracja.P_11 = reader.ReadString();
                                    break;
                                case "P_12":
                                    Model.Deklaracja.P_12 = reader.ReadString();
                                    break;
                                case "P_13":
                                    Model.Deklaracja.P_13 = reader.ReadString();
                                    break;
                                case "P_14":
                                    Model.Deklaracja.P_14 = reader.ReadString();
                                    break;
                                case "P_15":
                                    Model.Deklaracja.P_15 = reader.ReadString();
                                    break;
                                case "P_16":
                                    Model.Deklaracja.P_16 = reader.ReadString();
                                    break;
                                case "P_17":
                                    Model.Deklaracja.P_17 = reader.ReadString();
                                    break;
                                case "P_18":
                                    Model.Deklaracja.P_18 = reader.ReadString();
                                    break;
                                case "P_19":
                                    Model.Deklaracja.P_19 = reader.ReadString();
                                    break;
                                case "P_20":
                                    Model.Deklaracja.P_20 = reader.ReadString();
                                    break;
                                case "P_21":
                                    Model.Deklaracja.P_21 = reader.ReadString();
                                    break;
                                case "P_22":
                                    Model.Deklaracja.P_22 = reader.ReadString();
                                    break;
                                case "P_23":
                                    Model.Deklaracja.P_23 = reader.ReadString();
                                    break;
                                case "P_24":
                                    Model.Deklaracja.P_24 = reader.ReadString();
                                    break;
                                case "P_25":
                                    Model.Deklaracja.P_25 = reader.ReadString();
                                    break;
                                case "P_26":
                                    Model.Deklaracja.P_26 = reader.ReadString();
                                    break;
                                case "P_27":
                                    Model.Deklaracja.P_27 = reader.ReadString();
                                    break;
                                case "P_28":
                                    Model.Deklaracja.P_28 = reader.ReadString();
                                    break;
                                case "P_29":
                                    Model.Deklaracja.P_29 = reader.ReadString();
                                    break;
                                case "P_30":
                                    Model.Deklaracja.P_30 = reader.ReadString();
                                    break;
                                case "P_31":
                                    Model.Deklaracja.P_31 = reader.ReadString();
                                    break;
                                case "P_32":
                                    Model.Deklaracja.P_32 = reader.ReadString();
                                    break;
                                case "P_33":
                                    Model.Deklaracja.P_33 = reader.ReadString();
                                    break;
                                case "P_34":
                                    Model.Deklaracja.P_34 = reader.ReadString();
                                    break;
                                case "P_35":
                                    Model.Deklaracja.P_35 = reader.ReadString();
                                    break;
                                case "P_36":
                                    Model.Deklaracja.P_36 = reader.ReadString();
                                    break;
                                case "P_37":
                                    Model.Deklaracja.P_37 = reader.ReadString();
                                    break;
                                case "P_38":
                                    Model.Deklaracja.P_38 = reader.ReadString();
                                    break;
                                case "P_39":
                                    Model.Deklaracja.P_39 = reader.ReadString();
                                    break;
                                case "P_40":
                                    Model.Deklaracja.P_40 = reader.ReadString();
                                    break;
                                case "P_41":
                                    Model.Deklaracja.P_41 = reader.ReadString();
                                    break;
                                case "P_42":
                                    Model.Deklaracja.P_42 = reader.ReadString();
                                    break;
                                case "P_43":
                                    Model.Deklaracja.P_43 = reader.ReadString();
                                    break;
                                case "P_44":
                                    Model.Deklaracja.P_44 = reader.ReadString();
                                    break;
                                case "P_45":
                                    Model.Deklaracja.P_45 = reader.ReadString();
                                    break;
                                case "P_46":
                                    Model.Deklaracja.P_46 = reader.ReadString();
                                    break;
                                case "P_47":
                                    Model.Deklaracja.P_47 = reader.ReadString();
                                    break;
                                case "P_48":
                                    Model.Deklaracja.P_48 = reader.ReadString();
                                    break;
                                case "P_49":
                                    Model.Deklaracja.P_49 = reader.ReadString();
                                    break;
                                case "P_50":
                                    Model.Deklaracja.P_50 = reader.ReadString();
                                    break;
                                case "P_51":
                                    Model.Deklaracja.P_51 = reader.ReadString();
                                    break;
                                case "P_52":
                                    Model.Deklaracja.P_52 = reader.ReadString();
                                    break;
                                case "P_53":
                                    Model.Deklaracja.P_53 = reader.ReadString();
                                    break;
                                case "P_54":
                                    Model.Deklaracja.P_54 = reader.ReadString();
                                    break;
                                case "P_55":
                                    Model.Deklaracja.P_55 = reader.ReadString();
                                    break;
                                case "P_56":
                                    Model.Deklaracja.P_56 = reader.ReadString();
                                    break;
                                case "P_57":
                                    Model.Deklaracja.P_57 = reader.ReadString();
                                    break;
                                case "P_58":
                                    Model.Deklaracja.P_58 = reader.ReadString();
                                    break;
                                case "P_59":
                                    Model.Deklaracja.P_59 = reader.ReadString();
                                    break;
                                case "P_60":
                                    Model.Deklaracja.P_60 = reader.ReadString();
                                    break;
                                case "P_61":
                                    Model.Deklaracja.P_61 = reader.ReadString();
                                    break;
                                case "P_62":
                                    Model.Deklaracja.P_62 = reader.ReadString();
                                    break;
                                case "P_63":
                                    Model.Deklaracja.P_63 = reader.ReadString();
                                    break;
                                case "P_64":
                                    Model.Deklaracja.P_64 = reader.ReadString();
                                    break;
                                case "P_65":
                                    Model.Deklaracja.P_65 = reader.ReadString();
                                    break;
                                case "P_66":
                                    Model.Deklaracja.P_66 = reader.ReadString();
                                    break;
                                case "P_67":
                                    Model.Deklaracja.P_67 = reader.ReadString();
                                    break;
                                case "P_68":
                                    Model.Deklaracja.P_68 = reader.ReadString();
                                    break;
                                case "P_69":
                                    Model.Deklaracja.P_69 = reader.ReadString();
                                    break;
                                // P_ORDZU and Pouczenia are handled by the same switch as the
                                // numbered fields and stored as read.
                                case "P_ORDZU":
                                    Model.Deklaracja.P_ORDZU = reader.ReadString();
                                    break;
                                case "Pouczenia":
                                    Model.Deklaracja.Pouczenia = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }
                #endregion
                #region Ewidencja
                // Unlike the other sections, Ewidencja clears no messages on entry and stores no
                // Error of its own. Each row and control block clears and stores its own.
                if (reader.LocalName.Equals("Ewidencja") && reader.NodeType != XmlNodeType.EndElement)
                {
                    while (reader.Read())
                    {
                        // Leaving on the Ewidencja end tag hands control back to the outer loop,
                        // which then reads past it.
                        if (reader.LocalName.Equals("Ewidencja") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }
                        #region SprzedazWiersz
                        // Each SprzedazWiersz start tag begins one sales row. Its closing tag is
                        // consumed by the loop below, so the remaining checks in this pass see
                        // only that end tag.
                        if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType != XmlNodeType.EndElement )
                        {
                            // Demo clients keep only the first AppConfig.DemoLinesNo sales rows.
                            // With a limit of 10, rows are added while Count is 0 to 9; the 11th
                            // row fails the check. Its children are then read one by one by the
                            // Ewidencja loop, where no check matches them, so they are skipped.
                            if (AppConfig.Client.IsDemo == false || Model.Sprzedaz.Count < AppConfig.DemoLinesNo)
                            {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            // A fresh item per row, so no value carries over from one row to the
                            // next.
                            SprzedazItem SMI = new SprzedazItem();
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // The row's Error holds messages collected since its start
                                    // tag, because both messages were cleared on entry to the row.
                                    SMI.Error = validationErrorMessage;
                                    break;
                                }

                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    // Case labels must match the XML local names exactly, since
                                    // the switch is case-sensitive. Several labels differ from
                                    // their property names, so a rename on either side has to keep
                                    // the label in line with the file.
                                    switch (reader.LocalName)
                                    {
                                        case "LpSprzedazy":
                                            SMI.LpSprzedazy = reader.ReadString();
                                            break;
                                        case "NrKontrahenta":
                                            SMI.NrKontrahenta = reader.ReadString();
                                            break;
                                        // The element is spelled KodKrajuNadaniaTIN but is stored
                                        // in KodKrajuNadaniaTin on the sales item.
                                        case "KodKrajuNadaniaTIN":
                                            SMI.KodKrajuNadaniaTin = reader.ReadString();
                                            break;
                                        case "NazwaKontrahenta":
                                            SMI.NazwaKontrahenta = reader.ReadString();
                                            break;
                                        case "DowodSprzedazy":
                                            SMI.DowodSprzedazy = reader.ReadString();
                                            break;
                                        case "DataWystawienia":
                                            SMI.DataWystawienia = reader.ReadString();
                                            break;
                                        case "DataSprzedazy":
                                            SMI.DataSprzedazy = reader.ReadString();
                                            break;
                                        case "TypDokumentu":
                                            SMI.TypDokumentu = reader.ReadString();
                                            break;
                                        // GTU_01 to GTU_13 each set their own property, stored as
                                        // raw text without checking the value.
                                        case "GTU_01":
                                            SMI.GTU_01 = reader.ReadString();
                                            break;
                                        case "GTU_02":
                                            SMI.GTU_02 = reader.ReadString();
                                            break;
                                        case "GTU_03":
                                            SMI.GTU_03 = reader.ReadString();
                                            break;
                                        case "GTU_04":
                                            SMI.GTU_04 = reader.ReadString();
                                            break;
                                        case "GTU_05":
                                            SMI.GTU_05 = reader.ReadString();
                                            break;
                                        case "GTU_06":
                                            SMI.GTU_06 = reader.ReadString();
                                            break;
                                        case "GTU_07":
                                            SMI.GTU_07 = reader.ReadString();
                                            break;
                                        case "GTU_08":
                                            SMI.GTU_08 = reader.ReadString();
                                            break;
                                        case "GTU_09":
                                            SMI.GTU_09 = reader.ReadString();
                                            break;
                                        case "GTU_10":
                                            SMI.GTU_10 = reader.ReadString();
                                            break;
                                        case "GTU_11":
                                            SMI.GTU_11 = reader.ReadString();
                                            break;
                                        case "GTU_12":
                                            SMI.GTU_12 = reader.ReadString();
                                            break;
                                        case "GTU_13":
                                            SMI.GTU_13 = reader.ReadString();
                                            break;
                                        case "SW":
                                            SMI.SW = reader.ReadString();
                                            break;
                                        case "EE":
                                            SMI.EE = reader.ReadString();
                                            break;
                                        case "TP":
                                            SMI.TP = reader.ReadString();
                                            break;
                                        case "TT_WNT":
                                            SMI.TT_WNT = reader.ReadString();
                                            break;
                                        case "TT_D":
                                            SMI.TT_D = reader.ReadString();
                                            break;
                                        case "MR_T":
                                            SMI.MR_T = reader.ReadString();
                                            break;
                                        case "MR_UZ":
                                            SMI.MR_UZ = reader.ReadString();
                                            break;
                                        case "I_42":
                                            SMI.I_42 = reader.ReadString();
                                            break;
                                        case "I_63":
                                            SMI.I_63 = reader.ReadString();
                                            break;
                                        case "B_SPV":
                                            SMI.B_SPV = reader.ReadString();
                                            break;
                                        // The upper-case element names B_SPV_DOSTAWA and
                                        // B_MPV_PROWIZJA map to mixed-case properties.
                                        case "B_SPV_DOSTAWA":
                                            SMI.B_SPV_Dostawa = reader.ReadString();
                                            break;
                                        case "B_MPV_PROWIZJA":
                                            SMI.B_MPV_Prowizja = reader.ReadString();
                                            break;
                                        case "MPP":
                                            SMI.MPP = reader.ReadString();
                                            break;
                                        // The element name is shorter than its property,
                                        // KorektaPodstawyOpodatkowania, so a search by one name
                                        // will not find the other.
                                        case "KorektaPodstawyOpodt":
                                            SMI.KorektaPodstawyOpodatkowania = reader.ReadString();
                                            break;
                                        // K_10 to K_36 are copied one to one as raw strings. No
                                        // numeric parsing or totalling happens in this reader.
                                        case "K_10":
                                            SMI.K_10 = reader.ReadString();
                                            break;
                                        case "K_11":
                                            SMI.K_11 = reader.ReadString();
                                            break;
                                        case "K_12":
                                            SMI.K_12 = reader.ReadString();
                                            break;
                                        case "K_13":
                                            SMI.K_13 = reader.ReadString();
                                            break;
                                        case "K_14":
                                            SMI.K_14 = reader.ReadString();
                                            break;
                                        case "K_15":
                                            SMI.K_15 = reader.ReadString();
                                            break;
                                        case "K_16":
                                            SMI.K_16 = reader.ReadString();
                                            break;
                                        case "K_17":
                                            SMI.K_17 = reader.ReadString();
                                            break;
                                        case "K_18":
                                            SMI.K_18 = reader.ReadString();
                                            break;
                                        case "K_19":
                                            SMI.K_19 = reader.ReadString();
                                            break;
                                        case "K_20":
                                            SMI.K_20 = reader.ReadString();
                                            break;
                                        case "K_21":
                                            SMI.K_21 = reader.ReadString();
                                            break;
                                        case "K_22":
                                            SMI.K_22 = reader.ReadString();
                                            break;
                                        case "K_23":
                                            SMI.K_23 = reader.ReadString();
                                            break;
                                        case "K_24":
                                            SMI.K_24 = reader.ReadString();
                                            break;
                                        case "K_25":
                                            SMI.K_25 = reader.ReadString();
                                            break;
                                        case "K_26":
                                            SMI.K_26 = reader.ReadString();
                                            break;
                                        case "K_27":
                                            SMI.K_27 = reader.ReadString();
                                            break;
                                        case "K_28":
                                            SMI.K_28 = reader.ReadString();
                                            break;
                                        case "K_29":
                                            SMI.K_29 = reader.ReadString();
                                            break;
                                        case "K_30":
                                            SMI.K_30 = reader.ReadString();
                                            break;
                                        case "K_31":
                                            SMI.K_31 = reader.ReadString();
                                            break;
                                        case "K_32":
                                            SMI.K_32 = reader.ReadString();
                                            break;
                                        case "K_33":
                                            SMI.K_33 = reader.ReadString();
                                            break;
                                        case "K_34":
                                            SMI.K_34 = reader.ReadString();
                                            break;
                                        case "K_35":
                                            SMI.K_35 = reader.ReadString();
                                            break;
                                        case "K_36":
                                            SMI.K_36 = reader.ReadString();
                                            break;
                                        case "SprzedazVAT_Marza":
                                            SMI.SprzedazVAT_Marza = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                            // The row is added once its inner loop ends. That happens either on
                            // the end tag or when the input runs out, and in the latter case a
                            // partly filled row is still added.
                            Model.Sprzedaz.Add(SMI);
                        }
                        }
                        #endregion
                        #region SprzedazCtrl
                        // The control values are copied as read, whatever the demo cap did. In
                        // demo mode LiczbaWierszySprzedazy can therefore be larger than the number
                        // of rows held in Model.Sprzedaz.
                        if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // The stored Error covers only messages collected inside
                                    // SprzedazCtrl, because both messages were cleared at its
                                    // start tag.
                                    Model.SprzedazCtrl.Error = validationErrorMessage;
                                    break;
                                }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch(reader.LocalName)
                                    {
                                        case "LiczbaWierszySprzedazy":
                                            Model.SprzedazCtrl.LiczbaWierszySprzedazy = reader.ReadString();
                                            break;
                                        case "PodatekNalezny":
                                            Model.SprzedazCtrl.PodatekNalezny = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                        #endregion
                        #region ZakupWiersz
                        // Purchase rows follow the same pattern as sales rows: one item per
                        // ZakupWiersz, filled by local name and added after its end tag.
                        if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // The purchase cap counts Model.Zakup separately from the sales cap. A
                            // demo client can therefore keep up to DemoLinesNo rows of each kind.
                            if (AppConfig.Client.IsDemo == false || Model.Zakup.Count < AppConfig.DemoLinesNo)
                            {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            // A new item per row keeps one row's values out of the next.
                            ZakupItem ZMI = new ZakupItem();
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // As with sales rows, the Error holds only messages collected
                                    // since this row's start tag.
                                    ZMI.Error = validationErrorMessage;
                                    break;
                                }

                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                        switch (reader.LocalName)
                                    {
                                            case "LpZakupu":
                                            ZMI.LpZakupu = reader.ReadString();
                                            break;
                                        // Here the property keeps the upper-case TIN spelling,
                                        // unlike KodKrajuNadaniaTin on the sales item.
                                        case "KodKrajuNadaniaTIN":
                                            ZMI.KodKrajuNadaniaTIN = reader.ReadString();
                                            break;
                                        case "NrDostawcy":
                                            ZMI.NrDostawcy = reader.ReadString();
                                            break;
                                        case "NazwaDostawcy":
                                            ZMI.NazwaDostawcy = reader.ReadString();
                                            break;
                                        case "DowodZakupu":
                                            ZMI.DowodZakupu = reader.ReadString();
                                            break;
                                        case "DataZakupu":
                                            ZMI.DataZakupu = reader.ReadString();
                                            break;
                                        case "DataWplywu":
                                            ZMI.DataWplywu = reader.ReadString();
                                            break;
                                        case "DokumentZakupu":
                                            ZMI.DokumentZakupu = reader.ReadString();
                                            break;
                                        case "MPP":
                                            ZMI.MPP = reader.ReadString();
                                            break;
                                        case "IMP":
                                            ZMI.IMP = reader.ReadString();
                                            break;
                                        // K_40 to K_47 are copied as raw strings, with no
                                        // arithmetic between the gross and NETTO variants.
                                        case "K_40":
                                            ZMI.K_40 = reader.ReadString();
                                            break;
                                        case "K_41":
                                            ZMI.K_41 = reader.ReadString();
                                            break;
                                        case "K_42":
                                            ZMI.K_42 = reader.ReadString();
                                            break;
                                        case "K_43":
                                            ZMI.K_43 = reader.ReadString();
                                            break;
                                        case "K_44":
                                            ZMI.K_44 = reader.ReadString();
                                            break;
                                        case "K_45":
                                            ZMI.K_45 = reader.ReadString();
                                            break;
                                        case "K_46":
                                            ZMI.K_46 = reader.ReadString();
                                            break;
                                        // Upper-case K_46_NETTO and K_47_NETTO map to the
                                        // properties K_46_Netto and K_47_Netto.
                                        case "K_46_NETTO":
                                            ZMI.K_46_Netto = reader.ReadString();
                                            break;
                                        case "K_47":
                                            ZMI.K_47 = reader.ReadString();
                                            break;
                                        case "K_47_NETTO":
                                            ZMI.K_47_Netto = reader.ReadString();
                                            break;
                                        // The element is ZakupVAT_Marza, but the property has no
                                        // underscore.
                                        case "ZakupVAT_Marza":
                                            ZMI.ZakupVATMarza = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                            // The row is added when its loop exits, whether on its end tag or at
                            // the end of the input.
                            Model.Zakup.Add(ZMI);
                        }
                        }
                        #endregion
                        #region ZakupCtrl
                        // Like SprzedazCtrl, the values come straight from the file and are not
                        // checked against the rows kept in Model.Zakup.
                        if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // The stored Error holds only messages collected inside
                                    // ZakupCtrl, since both messages were cleared at its start.
                                    Model.ZakupCtrl.Error = validationErrorMessage;
                                    break;
                                }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch(reader.LocalName)
                                    {
                                        case "LiczbaWierszyZakupow":
                                            Model.ZakupCtrl.LiczbaWierszyZakupow = reader.ReadString();
                                            break;
                                        case "PodatekNaliczony":
                                            Model.ZakupCtrl.PodatekNaliczony = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                        #endregion
                        // Runs after every node in the Ewidencja loop, only for non-demo clients
                        // and a nonzero buffer. The node counter is not advanced inside this loop,
                        // so it keeps its value from when Ewidencja was entered. Example: buffer
                        // 30 and Ewidencja reached on pass 40 gives 40 >= 30, which triggers on
                        // the first inner node.
                        if (node>= buffer && buffer!=0 && AppConfig.Client.IsDemo == false)
                        {
                            // Marks the model as cut short for the caller. Nothing else in the
                            // model records where the read stopped.
                            Model.LoadFinished = false;
                            // The break leaves only the Ewidencja loop. The outer loop keeps
                            // reading, but it matches only the Naglowek, Podmiot1, Deklaracja and
                            // Ewidencja start tags, so rows met after this point are not added.
                            break;
                        }

                    }
                }
                #endregion


            }
            // The model is returned only after the outer loop has reached the end of the input,
            // whether or not the cutoff fired. LoadFinished tells the two cases apart.
            return Model;
        }

    }
}
