/*
 * Reads a V7M XML document in one forward pass and fills a single V7MModel with the Naglowek
 * fields, the Podmiot1 data, the Deklaracja fields, and the Ewidencja rows with their Ctrl blocks.
 * The outer loop walks the document node by node. When it meets the opening tag of a known
 * section, a nested loop copies the text of each recognised child element into the matching model
 * part until that section's closing tag. It then stores the inherited validationErrorMessage,
 * which is cleared when the section starts, as that part's Error. Every value is kept as the
 * string read, with no parsing. The AppConfig.Client flags decide three things: how many rows a
 * client with IsDemo keeps, whether a non-zero buffer can stop the Ewidencja pass early (leaving
 * LoadFinished false), and whether an unlisted NIP throws NipException.
 */
using JPK.Helpers;
using JPK.Models;
using JPK.Models.V7M;
using JPK.Xml.Writers;
using System;
using System.Linq;

namespace JPK.Xml.Readers
{
    /// <summary>
    /// Fills a V7MModel from the base class's reader. The reader, validationErrorMessage and
    /// validationWarningMessage used in Read are not declared here, so they come from Reader.
    /// </summary>
    public class V7MReader : Reader
    {
        /// <summary>
        /// Hands the V7M entry of JpkProp.Values, the path and the validate flag to the base
        /// constructor. Nothing else is prepared here, so the reader state that Read depends on is
        /// set up by Reader.
        /// </summary>
        public V7MReader(string xmlPath, Boolean validate)
            : base(JpkProp.Values[JpkType.V7M], xmlPath, validate)
        {
        }

        /// <summary>
        /// A non-zero buffer lets a client without IsDemo stop the Ewidencja pass early, while 0
        /// turns that check off. The method returns the model, or throws NipException from either
        /// NIP check. Malformed markup makes the XmlReader throw, and that exception also leaves
        /// this method without a model.
        /// </summary>
        public override Model Read(int buffer)
        {
            // Raised once per outer iteration only. The nested section loops call Read without
            // touching it, so it keeps one value while a section is being consumed.
            int line = 0;
            // One model receives every section. Its sub-objects and lists are dereferenced here
            // without being created, so V7MModel has to provide them already built.
            V7MModel model = new V7MModel();
            // Starts out as fully loaded. Only the buffer cutoff inside the Ewidencja loop sets it
            // back to false.
            model.LoadFinished = true;

            // Read returns false at end of input, which ends the pass. The section checks below
            // are separate ifs, not else-ifs. A block that stops on its own closing tag therefore
            // lets the following checks look at that same tag, and none of them treat a closing
            // tag as a start.
            while (reader.Read())
            {
                // Counts iterations, not nodes. Nodes skipped by MoveToContent or consumed inside
                // a section loop add nothing.
                line++;
                // MoveToContent skips whitespace, comments, processing instructions and the
                // declaration, so the name checks see an element, end tag or text. The nested
                // loops do not call it and filter on NodeType instead.
                reader.MoveToContent();

                // LocalName is the same on an element's opening and closing tag, so the EndElement
                // test stops a closing tag from starting a new pass. LocalName drops any namespace
                // prefix, so prefixed and unprefixed tags match alike. The Naglowek inside
                // Deklaracja never reaches this test, because the Deklaracja loop consumes it.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                {
                    // Clearing both message fields here makes the Error stored at the closing tag
                    // hold only text gathered while this Naglowek was being read.
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    // Consumes the whole Naglowek, so the outer loop never sees its child
                    // elements.
                    while (reader.Read())
                    {
                        // The section ends on its own closing tag. The node after it is left for
                        // the outer loop's next Read.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            // Plain assignment; the Naglowek inside Deklaracja later appends to
                            // this same property.
                            model.Naglowek.Error = validationErrorMessage;
                            break;
                        }
                        
                        // Only start tags are dispatched, so text, whitespace and end tags between
                        // fields fall through. Names are compared exactly and case-sensitively,
                        // and unknown elements are ignored. If an element repeats, the later value
                        // overwrites the earlier one.
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // Attributes are read before ReadString because ReadString
                                    // moves the reader off the start tag, and GetAttribute can no
                                    // longer reach them after that. A missing attribute gives
                                    // null.
                                    model.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    model.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    // ReadString returns the element's text and leaves the reader
                                    // on its closing tag, which the loop's next Read steps past.
                                    model.Naglowek.KodFormularza.Value = reader.ReadString();
                                    break;
                                case "WariantFormularza":
                                    model.Naglowek.WariantFormularza = reader.ReadString();
                                    break;
                                case "DataWytworzeniaJPK":
                                    // Dates, codes, Rok and Miesiac are stored exactly as written,
                                    // with no format or range check in this method.
                                    model.Naglowek.DataWytworzeniaJPK = reader.ReadString();
                                    break;
                                case "NazwaSystemu":
                                    model.Naglowek.NazwaSystemu = reader.ReadString();
                                    break;
                                case "CelZlozenia":
                                    model.Naglowek.CelZlozenia = reader.ReadString();
                                    break;
                                case "KodUrzedu":
                                    model.Naglowek.KodUrzedu = reader.ReadString();
                                    break;
                                case "Rok":
                                    model.Naglowek.Rok = reader.ReadString();
                                    break;
                                case "Miesiac":
                                    model.Naglowek.Miesiac = reader.ReadString();
                                    break;

                            }
                        }

                    }

                }

                // The Podmiot1 block handles either the OsobaFizyczna or the OsobaNiefizyczna
                // form. Both write into the one model.Podmiot object.
                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                {
                    // Clears the message fields for Podmiot1. The person block inside clears them
                    // again when it starts.
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    // Taken while the reader still sits on the Podmiot1 start tag, because the
                    // inner Read calls move past it. The value is null if rola is absent.
                    model.Podmiot.Rola = reader.GetAttribute("rola");

                    // Runs until the Podmiot1 closing tag. The two person blocks inside each
                    // consume their own subtree.
                    while (reader.Read())
                    {
                        // This store overwrites what a person block put into model.Podmiot.Error.
                        // Nothing clears the field after the person block starts, so the final
                        // value covers everything from that start up to this closing tag.
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        
                        // Fields of this form go into the same Podmiot properties as the
                        // OsobaNiefizyczna form. If both appeared, the later one would overwrite
                        // shared fields such as NIP, Email and Telefon.
                        if (reader.LocalName.Equals("OsobaFizyczna") && reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        {
                            // Clearing here drops anything gathered between the Podmiot1 start tag
                            // and this element.
                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            // Consumes the OsobaFizyczna subtree up to its closing tag.
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("OsobaFizyczna") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                {
                                    // Kept only until the Podmiot1 closing tag, which writes the
                                    // same property again.
                                    model.Podmiot.Error = validationErrorMessage;
                                    break;
                                }
                                
                                // Same dispatch rule as the Naglowek switch: start tags only,
                                // exact names, and later duplicates win.
                                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "NIP":
                                            // The NIP is assigned before the check below, so the
                                            // text is already on the model if the check throws.
                                            model.Podmiot.NIP = reader.ReadString();

                                            // The check runs as soon as the NIP is read. A client
                                            // without IsDemo whose NipList lacks this exact text
                                            // gets a NipException that ends Read, and the message
                                            // comes from LanguageHelper. With IsDemo set, any NIP
                                            // passes. The value is compared as read, with no
                                            // trimming or reformatting here.
                                            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                                throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));

                                            break;
                                        case "Email":
                                            model.Podmiot.Email = reader.ReadString();
                                            break;
                                        case "Telefon":
                                            model.Podmiot.Telefon = reader.ReadString();
                                            break;
                                        case "ImiePierwsze":
                                            model.Podmiot.ImiePierwsze = reader.ReadString();
                                            break;
                                        case "Nazwisko":
                                            model.Podmiot.Nazwisko = reader.ReadString();
                                            break;
                                        case "DataUrodzenia":
                                            model.Podmiot.DataUrodzenia = reader.ReadString();
                                            break;
                                    }
                                }

                            }

                        }

                        // The OsobaNiefizyczna form reads PelnaNazwa instead of the personal name
                        // fields. It shares NIP, Email and Telefon with the other form.
                        if (reader.LocalName.Equals("OsobaNiefizyczna") && reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        {
                            // Clears the fields so that this block's Error reflects only its own
                            // subtree.
                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            // Consumes the OsobaNiefizyczna subtree up to its closing tag.
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("OsobaNiefizyczna") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                {
                                    // Like the other form's store, this one is replaced when
                                    // Podmiot1 closes.
                                    model.Podmiot.Error = validationErrorMessage;
                                    break;
                                }
                                
                                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "NIP":
                                            model.Podmiot.NIP = reader.ReadString();

                                            // Same NipList rule as for OsobaFizyczna, so whichever
                                            // form the file uses, the NIP is checked.
                                            if(!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                                throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));

                                            break;
                                        case "PelnaNazwa":
                                            model.Podmiot.PelnaNazwa = reader.ReadString();
                                            break;
                                        case "Email":
                                            model.Podmiot.Email = reader.ReadString();
                                            break;
                                        case "Telefon":
                                            model.Podmiot.Telefon = reader.ReadString();
                                            break;
                                    }
                                }

                            }

                        }

                    }

                }

                // The Deklaracja block holds its own Naglowek, handled by a nested loop, followed
                // by the P_ fields. Every field is copied as text into model.Deklaracja.
                if (reader.LocalName.Equals("Deklaracja") && reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                {
                    // Reset for the Deklaracja part. The inner Naglowek clears the fields again
                    // when it begins.
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    // Runs until the Deklaracja closing tag. Each node first meets the inner
                    // Naglowek check, then the P_ switch.
                    while (reader.Read())
                    {
                        // The fields were last cleared when the inner Naglowek began.
                        // Deklaracja.Error therefore holds what was gathered from that point to
                        // here, so messages from the inner Naglowek show up both here and in
                        // Naglowek.Error.
                        if (reader.LocalName.Equals("Deklaracja") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.Deklaracja.Error = validationErrorMessage;
                            break;
                        }

                        // This Naglowek writes into the same model.Naglowek object as the
                        // top-level one. Its values go only into the Dekl-suffixed properties, so
                        // the top-level fields are left as they were.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        {
                            // Clearing here drops what the Deklaracja part gathered before this
                            // Naglowek, so the append below adds only this section's messages.
                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            // Consumes this Naglowek up to its closing tag. The P_ switch that
                            // follows then sees that closing tag, which is not an element, so
                            // nothing is assigned from it.
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("Naglowek") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                {
                                    // Added to the error text that the top-level header stored
                                    // earlier in model.Naglowek.
                                    model.Naglowek.Error += validationErrorMessage;
                                    break;
                                }
                                
                                // Only KodFormularzaDekl and WariantFormularzaDekl are recognised
                                // here. Any other child is passed over.
                                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "KodFormularzaDekl":
                                            // All four attributes are read from the start tag
                                            // before ReadString moves off it. Any that are missing
                                            // come back as null.
                                            model.Naglowek.KodFormularzaDekl.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                            model.Naglowek.KodFormularzaDekl.KodPodatku = reader.GetAttribute("kodPodatku");
                                            model.Naglowek.KodFormularzaDekl.RodzajZobowiazania = reader.GetAttribute("rodzajZobowiazania");
                                            model.Naglowek.KodFormularzaDekl.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                            // The element text is read last, after the attributes
                                            // it carries.
                                            model.Naglowek.KodFormularzaDekl.Value = reader.ReadString();
                                            break;
                                        case "WariantFormularzaDekl":
                                            model.Naglowek.WariantFormularzaDekl = reader.ReadString();
                                            break;
                                    }
                                }

                            }

                        }

                        // Dispatches the Deklaracja fields by LocalName, so a matching element at
                        // any depth inside Deklaracja is taken. Fields missing from the file keep
                        // whatever value the model already had.
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                // P_10 through P_69 map one to one onto properties of the same
                                // name. Amounts stay as text exactly as written, for example
                                // "1234.00" is stored unchanged.
                                case "P_10":
                                    model.Deklaracja.P_10 = reader.ReadString();
                                    break;
                                case "P_11":
                                    model.Deklaracja.P_11 = reader.ReadString();
                                    break;
                                case "P_12":
                                    model.Deklaracja.P_12 = reader.ReadString();
                                    break;
                                case "P_13":
                                    model.Deklaracja.P_13 = reader.ReadString();
                                    break;
                                case "P_14":
                                    model.Deklaracja.P_14 = reader.ReadString();
                                    break;
                                case "P_15":
                                    model.Deklaracja.P_15 = reader.ReadString();
                                    break;
                                case "P_16":
                                    model.Deklaracja.P_16 = reader.ReadString();
                                    break;
                                case "P_17":
                                    model.Deklaracja.P_17 = reader.ReadString();
                                    break;
                                case "P_18":
                                    model.Deklaracja.P_18 = reader.ReadString();
                                    break;
                                case "P_19":
                                    model.Deklaracja.P_19 = reader.ReadString();
                                    break;
                                case "P_20":
                                    model.Deklaracja.P_20 = reader.ReadString();
                                    break;
                                case "P_21":
                                    model.Deklaracja.P_21 = reader.ReadString();
                                    break;
                                case "P_22":
                                    model.Deklaracja.P_22 = reader.ReadString();
                                    break;
                                case "P_23":
                                    model.Deklaracja.P_23 = reader.ReadString();
                                    break;
                                case "P_24":
                                    model.Deklaracja.P_24 = reader.ReadString();
                                    break;
                                case "P_25":
                                    model.Deklaracja.P_25 = reader.ReadString();
                                    break;
                                case "P_26":
                                    model.Deklaracja.P_26 = reader.ReadString();
                                    break;
                                case "P_27":
                                    model.Deklaracja.P_27 = reader.ReadString();
                                    break;
                                case "P_28":
                                    model.Deklaracja.P_28 = reader.ReadString();
                                    break;
                                case "P_29":
                                    model.Deklaracja.P_29 = reader.ReadString();
                                    break;
                                case "P_30":
                                    model.Deklaracja.P_30 = reader.ReadString();
                                    break;
                                case "P_31":
                                    model.Deklaracja.P_31 = reader.ReadString();
                                    break;
                                case "P_32":
                                    model.Deklaracja.P_32 = reader.ReadString();
                                    break;
                                case "P_33":
                                    model.Deklaracja.P_33 = reader.ReadString();
                                    break;
                                case "P_34":
                                    model.Deklaracja.P_34 = reader.ReadString();
                                    break;
                                case "P_35":
                                    model.Deklaracja.P_35 = reader.ReadString();
                                    break;
                                case "P_36":
                                    model.Deklaracja.P_36 = reader.ReadString();
                                    break;
                                case "P_37":
                                    model.Deklaracja.P_37 = reader.ReadString();
                                    break;
                                case "P_38":
                                    model.Deklaracja.P_38 = reader.ReadString();
                                    break;
                                case "P_39":
                                    model.Deklaracja.P_39 = reader.ReadString();
                                    break;
                                case "P_40":
                                    model.Deklaracja.P_40 = reader.ReadString();
                                    break;
                                case "P_41":
                                    model.Deklaracja.P_41 = reader.ReadString();
                                    break;
                                case "P_42":
                                    model.Deklaracja.P_42 = reader.ReadString();
                                    break;
                                case "P_43":
                                    model.Deklaracja.P_43 = reader.ReadString();
                                    break;
                                case "P_44":
                                    model.Deklaracja.P_44 = reader.ReadString();
                                    break;
                                case "P_45":
                                    model.Deklaracja.P_45 = reader.ReadString();
                                    break;
                                case "P_46":
                                    model.Deklaracja.P_46 = reader.ReadString();
                                    break;
                                case "P_47":
                                    model.Deklaracja.P_47 = reader.ReadString();
                                    break;
                                case "P_48":
                                    model.Deklaracja.P_48 = reader.ReadString();
                                    break;
                                case "P_49":
                                    model.Deklaracja.P_49 = reader.ReadString();
                                    break;
                                case "P_50":
                                    model.Deklaracja.P_50 = reader.ReadString();
                                    break;
                                case "P_51":
                                    model.Deklaracja.P_51 = reader.ReadString();
                                    break;
                                case "P_52":
                                    model.Deklaracja.P_52 = reader.ReadString();
                                    break;
                                case "P_53":
                                    model.Deklaracja.P_53 = reader.ReadString();
                                    break;
                                case "P_54":
                                    model.Deklaracja.P_54 = reader.ReadString();
                                    break;
                                case "P_55":
                                    model.Deklaracja.P_55 = reader.ReadString();
                                    break;
                                case "P_56":
                                    model.Deklaracja.P_56 = reader.ReadString();
                                    break;
                                case "P_57":
                                    model.Deklaracja.P_57 = reader.ReadString();
                                    break;
                                case "P_58":
                                    model.Deklaracja.P_58 = reader.ReadString();
                                    break;
                                case "P_59":
                                    model.Deklaracja.P_59 = reader.ReadString();
                                    break;
                                case "P_60":
                                    model.Deklaracja.P_60 = reader.ReadString();
                                    break;
                                case "P_61":
                                    model.Deklaracja.P_61 = reader.ReadString();
                                    break;
                                case "P_62":
                                    model.Deklaracja.P_62 = reader.ReadString();
                                    break;
                                case "P_63":
                                    model.Deklaracja.P_63 = reader.ReadString();
                                    break;
                                case "P_64":
                                    model.Deklaracja.P_64 = reader.ReadString();
                                    break;
                                case "P_65":
                                    model.Deklaracja.P_65 = reader.ReadString();
                                    break;
                                case "P_66":
                                    model.Deklaracja.P_66 = reader.ReadString();
                                    break;
                                case "P_67":
                                    model.Deklaracja.P_67 = reader.ReadString();
                                    break;
                                case "P_68":
                                    model.Deklaracja.P_68 = reader.ReadString();
                                    break;
                                case "P_69":
                                    model.Deklaracja.P_69 = reader.ReadString();
                                    break;
                                // P_ORDZU and Pouczenia follow the same rule: stored as text, with
                                // the last occurrence winning.
                                case "P_ORDZU":
                                    model.Deklaracja.P_ORDZU = reader.ReadString();
                                    break;
                                case "Pouczenia":
                                    model.Deklaracja.Pouczenia = reader.ReadString();
                                    break;
                            }
                        }

                    }

                }


                // Ewidencja holds the SprzedazWiersz and ZakupWiersz rows and their Ctrl blocks.
                // Unlike the other sections, it neither clears the message fields on entry nor
                // stores an Error of its own. Each row and Ctrl block resets and stores its own
                // instead.
                if (reader.LocalName.Equals("Ewidencja") && reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                {
                    // Walks the nodes directly under Ewidencja. Each row or Ctrl block consumes
                    // its subtree, and control then returns here.
                    while (reader.Read())
                    {
                        // The loop also ends through the buffer check at its bottom.
                        if (reader.LocalName.Equals("Ewidencja") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            break;
                        }

                        // Every SprzedazWiersz start tag either yields one SprzedazItem, appended
                        // in document order, or is skipped by the row cap.
                        if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        {

                            // Row cap: a client with IsDemo keeps at most AppConfig.DemoLinesNo
                            // rows. With a cap of 10, the 11th row finds Count at 10 and is
                            // skipped. Its child elements are then read by the enclosing loop,
                            // match none of the checks at this level and are passed over, so
                            // parsing picks up again at the next row. Clients without IsDemo keep
                            // every row.
                            if (!AppConfig.Client.IsDemo || model.Sprzedaz.Count < AppConfig.DemoLinesNo)
                            {

                                // Cleared per row, so each item's Error covers only that row.
                                validationErrorMessage = "";
                                validationWarningMessage = "";

                                // A new item for every row, so a field missing from one row never
                                // carries over from the row before.
                                var item = new SprzedazItem();

                                // Reads the row's children until its closing tag. Each recognised
                                // child sets one property.
                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                    {
                                        // The row's Error is the text gathered between this row's
                                        // start tag and its closing tag.
                                        item.Error = validationErrorMessage;
                                        break;
                                    }
                                    
                                    // Same dispatch rule as elsewhere: start tags only, exact
                                    // case-sensitive names, unknown children ignored.
                                    if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                    {
                                        switch (reader.LocalName)
                                        {
                                            // LpSprzedazy is stored as text. Nothing here checks
                                            // that the numbering is consecutive or matches the
                                            // item's position in the list.
                                            case "LpSprzedazy":
                                                item.LpSprzedazy = reader.ReadString();
                                                break;
                                            case "NrKontrahenta":
                                                item.NrKontrahenta = reader.ReadString();
                                                break;
                                            case "KodKrajuNadaniaTIN":
                                                // The label keeps the XML spelling
                                                // KodKrajuNadaniaTIN, while the property is
                                                // KodKrajuNadaniaTin. A rename has to keep the two
                                                // sides apart.
                                                item.KodKrajuNadaniaTin = reader.ReadString();
                                                break;
                                            case "NazwaKontrahenta":
                                                item.NazwaKontrahenta = reader.ReadString();
                                                break;
                                            case "DowodSprzedazy":
                                                item.DowodSprzedazy = reader.ReadString();
                                                break;
                                            case "DataWystawienia":
                                                item.DataWystawienia = reader.ReadString();
                                                break;
                                            case "DataSprzedazy":
                                                item.DataSprzedazy = reader.ReadString();
                                                break;
                                            case "TypDokumentu":
                                                item.TypDokumentu = reader.ReadString();
                                                break;
                                            case "GTU_01":
                                                // GTU_01 to GTU_13 are stored as the file's text
                                                // rather than as flags, so whatever value a marker
                                                // carries is kept as written.
                                                item.GTU_01 = reader.ReadString();
                                                break;
                                            case "GTU_02":
                                                item.GTU_02 = reader.ReadString();
                                                break;
                                            case "GTU_03":
                                                item.GTU_03 = reader.ReadString();
                                                break;
                                            case "GTU_04":
                                                item.GTU_04 = reader.ReadString();
                                                break;
                                            case "GTU_05":
                                                item.GTU_05 = reader.ReadString();
                                                break;
                                            case "GTU_06":
                                                item.GTU_06 = reader.ReadString();
                                                break;
                                            case "GTU_07":
                                                item.GTU_07 = reader.ReadString();
                                                break;
                                            case "GTU_08":
                                                item.GTU_08 = reader.ReadString();
                                                break;
                                            case "GTU_09":
                                                item.GTU_09 = reader.ReadString();
                                                break;
                                            case "GTU_10":
                                                item.GTU_10 = reader.ReadString();
                                                break;
                                            case "GTU_11":
                                                item.GTU_11 = reader.ReadString();
                                                break;
                                            case "GTU_12":
                                                item.GTU_12 = reader.ReadString();
                                                break;
                                            case "GTU_13":
                                                item.GTU_13 = reader.ReadString();
                                                break;
                                            case "SW":
                                                item.SW = reader.ReadString();
                                                break;
                                            case "EE":
                                                item.EE = reader.ReadString();
                                                break;
                                            case "TP":
                                                item.TP = reader.ReadString();
                                                break;
                                            case "TT_WNT":
                                                item.TT_WNT = reader.ReadString();
                                                break;
                                            case "TT_D":
                                                item.TT_D = reader.ReadString();
                                                break;
                                            case "MR_T":
                                                item.MR_T = reader.ReadString();
                                                break;
                                            case "MR_UZ":
                                                item.MR_UZ = reader.ReadString();
                                                break;
                                            case "I_42":
                                                item.I_42 = reader.ReadString();
                                                break;
                                            case "I_63":
                                                item.I_63 = reader.ReadString();
                                                break;
                                            case "B_SPV":
                                                // The remaining markers (SW through B_SPV) follow
                                                // the same pattern: the text is copied, and a marker
                                                // missing from the row stays unset on this fresh
                                                // item.
                                                item.B_SPV = reader.ReadString();
                                                break;
                                            case "B_SPV_DOSTAWA":
                                                // The upper-case XML names B_SPV_DOSTAWA and
                                                // B_MPV_PROWIZJA map to mixed-case properties. The
                                                // labels must keep the XML case because string
                                                // switches match case-sensitively.
                                                item.B_SPV_Dostawa = reader.ReadString();
                                                break;
                                            case "B_MPV_PROWIZJA":
                                                item.B_MPV_Prowizja = reader.ReadString();
                                                break;
                                            case "MPP":
                                                item.MPP = reader.ReadString();
                                                break;
                                            case "KorektaPodstawyOpodt":
                                                // The element name is the shortened
                                                // KorektaPodstawyOpodt, while the property spells
                                                // the word out in full.
                                                item.KorektaPodstawyOpodatkowania = reader.ReadString();
                                                break;
                                            case "K_10":
                                                // K_10 through K_36 map one to one onto item
                                                // properties and stay unparsed text.
                                                item.K_10 = reader.ReadString();
                                                break;
                                            case "K_11":
                                                item.K_11 = reader.ReadString();
                                                break;
                                            case "K_12":
                                                item.K_12 = reader.ReadString();
                                                break;
                                            case "K_13":
                                                item.K_13 = reader.ReadString();
                                                break;
                                            case "K_14":
                                                item.K_14 = reader.ReadString();
                                                break;
                                            case "K_15":
                                                item.K_15 = reader.ReadString();
                                                break;
                                            case "K_16":
                                                item.K_16 = reader.ReadString();
                                                break;
                                            case "K_17":
                                                item.K_17 = reader.ReadString();
                                                break;
                                            case "K_18":
                                                item.K_18 = reader.ReadString();
                                                break;
                                            case "K_19":
                                                item.K_19 = reader.ReadString();
                                                break;
                                            case "K_20":
                                                item.K_20 = reader.ReadString();
                                                break;
                                            case "K_21":
                                                item.K_21 = reader.ReadString();
                                                break;
                                            case "K_22":
                                                item.K_22 = reader.ReadString();
                                                break;
                                            case "K_23":
                                                item.K_23 = reader.ReadString();
                                                break;
                                            case "K_24":
                                                item.K_24 = reader.ReadString();
                                                break;
                                            case "K_25":
                                                item.K_25 = reader.ReadString();
                                                break;
                                            case "K_26":
                                                item.K_26 = reader.ReadString();
                                                break;
                                            case "K_27":
                                                item.K_27 = reader.ReadString();
                                                break;
                                            case "K_28":
                                                item.K_28 = reader.ReadString();
                                                break;
                                            case "K_29":
                                                item.K_29 = reader.ReadString();
                                                break;
                                            case "K_30":
                                                item.K_30 = reader.ReadString();
                                                break;
                                            case "K_31":
                                                item.K_31 = reader.ReadString();
                                                break;
                                            case "K_32":
                                                item.K_32 = reader.ReadString();
                                                break;
                                            case "K_33":
                                                item.K_33 = reader.ReadString();
                                                break;
                                            case "K_34":
                                                item.K_34 = reader.ReadString();
                                                break;
                                            case "K_35":
                                                item.K_35 = reader.ReadString();
                                                break;
                                            case "K_36":
                                                item.K_36 = reader.ReadString();
                                                break;
                                            case "SprzedazVAT_Marza":
                                                // SprzedazVAT_Marza is the last field recognised for
                                                // a row. Anything after it in the row is ignored.
                                                item.SprzedazVAT_Marza = reader.ReadString();
                                                break;
                                        }
                                    }

                                }

                                // Added once the row's closing tag is reached. It is also added if
                                // Read hits end of input first, so a truncated file still
                                // contributes its last partial row.
                                model.Sprzedaz.Add(item);

                            }

                        }

                        // The Ctrl block is read in full whatever the row cap. With 100 rows in
                        // the file and a cap of 10, Sprzedaz.Count is 10 while
                        // LiczbaWierszySprzedazy keeps the file's "100".
                        if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        {
                            // Cleared so that SprzedazCtrl.Error covers only this block.
                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            // Consumes SprzedazCtrl up to its closing tag.
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                {
                                    // Stores the messages gathered inside SprzedazCtrl only.
                                    model.SprzedazCtrl.Error = validationErrorMessage;
                                    break;
                                }
                                
                                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "LiczbaWierszySprzedazy":
                                            // Both Ctrl values are kept as the file's text. This
                                            // method never compares them with the rows it read.
                                            model.SprzedazCtrl.LiczbaWierszySprzedazy = reader.ReadString();
                                            break;
                                        case "PodatekNalezny":
                                            model.SprzedazCtrl.PodatekNalezny = reader.ReadString();
                                            break;
                                    }
                                }

                            }

                        }

                        // ZakupWiersz rows follow the SprzedazWiersz pattern. Each row gets a new
                        // ZakupItem, has its own Error, and is appended in document order.
                        if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        {
                            // The cap is counted on model.Zakup separately, so a client with
                            // IsDemo can keep up to DemoLinesNo rows in each of the two lists.
                            if (!AppConfig.Client.IsDemo || model.Zakup.Count < AppConfig.DemoLinesNo)
                            {
                                // Cleared per row so ZakupItem.Error covers only this row.
                                validationErrorMessage = "";
                                validationWarningMessage = "";

                                var item = new ZakupItem();

                                // Reads this row's children until its closing tag, or until end of
                                // input.
                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                    {
                                        // Records the text gathered since this row started.
                                        item.Error = validationErrorMessage;
                                        break;
                                    }
                                    
                                    if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                    {
                                        switch (reader.LocalName)
                                        {

                                            case "LpZakupu":
                                                item.LpZakupu = reader.ReadString();
                                                break;
                                            case "KodKrajuNadaniaTIN":
                                                // In ZakupItem the property keeps the upper-case
                                                // TIN, unlike SprzedazItem's KodKrajuNadaniaTin.
                                                item.KodKrajuNadaniaTIN = reader.ReadString();
                                                break;
                                            case "NrDostawcy":
                                                item.NrDostawcy = reader.ReadString();
                                                break;
                                            case "NazwaDostawcy":
                                                item.NazwaDostawcy = reader.ReadString();
                                                break;
                                            case "DowodZakupu":
                                                item.DowodZakupu = reader.ReadString();
                                                break;
                                            case "DataZakupu":
                                                item.DataZakupu = reader.ReadString();
                                                break;
                                            case "DataWplywu":
                                                item.DataWplywu = reader.ReadString();
                                                break;
                                            case "DokumentZakupu":
                                                item.DokumentZakupu = reader.ReadString();
                                                break;
                                            case "MPP":
                                                // MPP and IMP are copied as text, like the row
                                                // markers in SprzedazWiersz.
                                                item.MPP = reader.ReadString();
                                                break;
                                            case "IMP":
                                                item.IMP = reader.ReadString();
                                                break;
                                            case "K_40":
                                                // K_40 through K_47 map one to one onto ZakupItem
                                                // properties and stay unparsed.
                                                item.K_40 = reader.ReadString();
                                                break;
                                            case "K_41":
                                                item.K_41 = reader.ReadString();
                                                break;
                                            case "K_42":
                                                item.K_42 = reader.ReadString();
                                                break;
                                            case "K_43":
                                                item.K_43 = reader.ReadString();
                                                break;
                                            case "K_44":
                                                item.K_44 = reader.ReadString();
                                                break;
                                            case "K_45":
                                                item.K_45 = reader.ReadString();
                                                break;
                                            case "K_46":
                                                item.K_46 = reader.ReadString();
                                                break;
                                            case "K_47":
                                                item.K_47 = reader.ReadString();
                                                break;
                                            case "ZakupVAT_Marza":
                                                // ZakupVAT_Marza maps to ZakupVATMarza, which has no
                                                // underscore.
                                                item.ZakupVATMarza = reader.ReadString();
                                                break;


                                        }
                                    }

                                }

                                // Added after the closing tag, or at end of input if the row is
                                // never closed.
                                model.Zakup.Add(item);
                            }

                        }

                        // Like SprzedazCtrl, this block is read regardless of the row cap, so its
                        // counts describe the file rather than the list kept.
                        if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        {
                            // Cleared so ZakupCtrl.Error covers only this block.
                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            while (reader.Read())
                            {
                                // Ends on the ZakupCtrl closing tag, which the checks below do not
                                // treat as a start.
                                if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                {
                                    model.ZakupCtrl.Error = validationErrorMessage;
                                    break;
                                }
                                
                                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "LiczbaWierszyZakupow":
                                            // LiczbaWierszyZakupow and PodatekNaliczony are stored
                                            // as written, with no check against model.Zakup.
                                            model.ZakupCtrl.LiczbaWierszyZakupow = reader.ReadString();
                                            break;

                                        case "PodatekNaliczony":
                                            model.ZakupCtrl.PodatekNaliczony = reader.ReadString();
                                            break;
                                    }
                                }

                            }
                        }

                        // Early stop, active only when buffer is non-zero and the client lacks
                        // IsDemo. It runs once per node read at Ewidencja level, so after each
                        // whole row or Ctrl block, since those blocks end on their closing tag.
                        // Nothing in this loop raises line, so the comparison uses the count
                        // reached when Ewidencja began. With buffer 0, or with IsDemo set, it
                        // never fires.
                        if (line >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                        {
                            // Marks the model as partial, so the caller can tell it apart from a
                            // model whose Ewidencja was read to its end.
                            model.LoadFinished = false;
                            // Leaves only the Ewidencja loop, and the outer loop then keeps
                            // reading until end of input. Rows and Ctrl blocks are handled only
                            // inside this block, so anything still left in this Ewidencja is not
                            // added.
                            break;
                        }

                    }

                }


            }

            // Returned both when the input was read to its end and when the cutoff fired.
            // LoadFinished tells the two cases apart.
            return model;
        }
        
    }
}
