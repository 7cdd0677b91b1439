/*
 * Parses a settings XML document into a tree of sections that hold named fields, reading the text
 * inside each element as a run of name = value ; entries. A value of "?" marks a field as unknown,
 * and an element whose whole text is "?" marks its entire section as unknown. Two parsed trees can
 * then be combined: updateMeWithThisOne copies the known values of another tree into this one, and
 * resolveQuestionMarkUsingThisOne fills unknown values from another tree. getDA2AsXMLString writes
 * the tree back as XML, leaving out unknown values and empty sections. Every tree operation starts
 * from root, so one of the parse calls must succeed first.
 */
using System;
using System.IO;
using System.Globalization;
using System.Xml;

using System.Collections.Generic;  // for List

namespace galneTra
{
    /// <summary>
    /// Each instance owns a single tree that a parse call rebuilds from scratch. The merge methods
    /// read the other instance's root directly.
    /// </summary>
    class DA2Parser
    {
        /// <summary>
        /// Joins the items of a repeated name into one stored string. Voce flags itself as an array
        /// whenever this character is present, so a value that contains it as plain text is also
        /// treated as an array.
        /// </summary>
        const char ARRAY_SEP = '§';

        /// <summary>
        /// One named field of a section. When the same name appears more than once, its values are
        /// joined with ARRAY_SEP: a=1; a=2; leaves the value "1§2" with isArray true.
        /// </summary>
        private class Voce
        {
            private string name;
            private bool bIsArray;
            private string value;

            /// <summary>
            /// Going through replaceValue derives bIsArray from the incoming text, so a value that
            /// already holds ARRAY_SEP starts out as an array.
            /// </summary>
            public Voce(string nameIN, string valueIN)
            {
                name = nameIN.Trim();
                value = "";
                replaceValue(valueIN);
            }
            public string getName()
            {
                return name;
            }
            public string getValueAsString()
            {
                return value;
            }
            /// <summary>
            /// When the stored value is empty, the new item replaces it without a separator and
            /// without setting bIsArray, so an earlier empty item is lost: "" then "x" gives "x".
            /// Otherwise "1" then "2" gives "1§2" and sets bIsArray.
            /// </summary>
            public void addValueAndTransformToArray(string s)
            {
                if (value == "")
                {
                    value = s;
                    return;
                }
                bIsArray = true;
                value += ARRAY_SEP;
                value += s;
            }

            /// <summary>
            /// Clears the array flag and derives it again from the new text, so copying a joined
            /// value from another Voce keeps it an array.
            /// </summary>
            public void replaceValue(string s)
            {
                bIsArray = false;
                value = s;
                if (value.IndexOf(ARRAY_SEP) >= 0)
                {
                    bIsArray = true;
                }
            }

            public bool isArray()
            {
                return bIsArray;
            }

            public bool isANumber()
            {
                return DA2Parser.isANumber(this.value);
            }

            /// <summary>
            /// Only the exact text "?" counts, so an array such as "1§?" is not a question as a
            /// whole.
            /// </summary>
            public bool isAQuestion()
            {
                if (this.value == "?")
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Moves i past space characters only, not tabs or newlines. Returns false once i reaches
        /// n, which the callers treat as a quiet end of parsing.
        /// </summary>
        public static bool skipSpazi(ref string sXML, ref int i, int n)
        {
            while (i < n)
            {
                if ((sXML.Substring(i, 1) == " "))
                {
                  i++;
                  continue;
                }
                break;
            }
            if (i >= n)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads unsigned decimal digits starting at i and leaves i on the first non-digit. Returns
        /// false, with i unchanged, when no digit is there. For example, at "12;" it yields "12"
        /// and leaves i on ';'.
        /// </summary>
        public static bool extractNumber(ref string sXML, ref int i, int n, ref string out_value)
        {
            out_value = "";
            while (i < n)
            {
                char ch = sXML[i];
                if ((ch >= '0') && (ch <= '9'))
                {
                    out_value += ch; // string concatenation
                    i++;
                    continue;
                }
                break;
            }
            if (out_value=="")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Expects i on an opening quote and collects characters up to the next quote, with no
        /// escape sequences, so a value cannot contain a quote. On success i ends just past the
        /// closing quote. Without a closing quote it returns false with i at n.
        /// </summary>
        public static bool extractString(ref string sXML, ref int i, int n, ref string out_value)
        {
            out_value = "";
            char ch = sXML[i];
            if (ch != '"')
            {
                return false;
            }
            i++;  // skip "
            while (i < n)
            {
                ch = sXML[i];
                if (ch == '"') {
                    i++;  // skip "
                    return true;
                }
                out_value += ch; // string concatenation
                i++;
            }
            return false;
        }

        /// <summary>
        /// This accepts only the digits 0-9, as extractNumber reads an unquoted value back, so
        /// "1.5" and "-2" are not numbers and are written quoted. Empty text is not a number.
        /// </summary>
        public static bool isANumber(string value)
        {
            if (value == "")
                return false;
            foreach (char ch in value)
            {
                if ((ch < '0') || (ch > '9'))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// &amp; is replaced first so that the &amp; of the &amp;lt; and &amp;gt; added afterwards
        /// is not escaped a second time. Quotes are left as they are because values are written as
        /// element text.
        /// </summary>
        private static string escapeXmlText(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// A node of the tree: one element with its parsed fields in vociList and its child
        /// elements in subsectionList, both kept in the order they were added. Children with the
        /// same name are told apart by arrayIndex.
        /// </summary>
        private class Section
        {
            /// <summary>
            /// Set when the element's whole text is "?". hasAnyValorizedField then reports no value
            /// for this section, and resolveQuestionMarkUsingThisOne copies the other tree in
            /// whole.
            /// </summary>
            private bool bAllSectionIsAQuestion;
            private string name;
            /// <summary>
            /// Position among siblings of the same name: the count of same-named siblings that
            /// already existed when it was parsed (0 for the first). For VMCSel it is the S
            /// attribute minus one.
            /// </summary>
            public int arrayIndex;
            List<Voce> vociList;
            List<Section> subsectionList;

            public Section(string nameIN, int arrayIndex)
            {
                name = nameIN;
                this.arrayIndex = arrayIndex;
                vociList = new List<Voce>(32);
                subsectionList = new List<Section>(16);
                bAllSectionIsAQuestion = false;
            }

            public string getName()
            {
                return name;
            }

            public int getArrayIndex()
            {
                return arrayIndex;
            }

            /// <summary>
            /// Appends a new child and returns it. It does not check for an existing child with the
            /// same name and index.
            /// </summary>
            public Section addSubsection(string sectionName, int arrayIndex)
            {
                int q = subsectionList.Count;
                Section s = new Section(sectionName, arrayIndex);
                subsectionList.Add(s);
                return subsectionList[q]; // ritorna il riferimento in lista.
                                          // meglio farlo così che qui per com'è strutturato tutto.
                                          // il Section "sectionName" che stiamo creando sta ancora venendo parsato e non è pronto e consistente.
                                          // parsandolo, creerà altre subsection e get-Priva le proprie vociLists.
            }

            public int getNumSubsection()
            {
                return subsectionList.Count;
            }

            public Section getSubsectionByIndex(int i)
            {
                return subsectionList[i];
            }

            /// <summary>
            /// Matches on the exact, case-sensitive name and an equal arrayIndex, and returns the
            /// first match or null. countSubsectionByName, by contrast, ignores case.
            /// </summary>
            public Section findSubsectionByName(string sectionName, int arrayIndex)
            {
                int q = subsectionList.Count;
                for (int i = 0; i < q; i++)
                {
                    if (subsectionList[i].arrayIndex != arrayIndex)
                        continue;
                    if (subsectionList[i].getName() == sectionName)
                    {
                        return subsectionList[i];
                    }
                }
                return null;
            }

            /// <summary>
            /// Counts children whose name matches while ignoring case. parseXML uses this count as
            /// the arrayIndex of the next child, so the third &lt;sem&gt; gets index 2.
            /// </summary>
            public int countSubsectionByName(string sectionName)
            {
                int nCount = 0;
                int q = subsectionList.Count;
                for (int i = 0; i < q; i++)
                {
                    if (0 == String.Compare(subsectionList[i].getName(), sectionName, true))
                        nCount++;
                }
                return nCount;
            }

            /// <summary>
            /// A name seen before gets the value appended as an array item instead of a second
            /// Voce, so each exact name appears once in vociList.
            /// </summary>
            public void addVoce(string nomeVoce, string value)
            {
                int i = priv_getVoceIndexByName(nomeVoce);
                if (i == -1)
                {
                    Voce v = new Voce(nomeVoce, value);
                    vociList.Add(v);
                    return;
                }
                vociList[i].addValueAndTransformToArray(value);
            }

            public int getNumVoci()
            {
                if (vociList == null)
                    return 0;
                return vociList.Count;
            }

            public int countVociByName(string name)
            {
                int nCount = 0;
                int q = vociList.Count;
                for (int i = 0; i < q; i++)
                {
                    if (0 == String.Compare(vociList[i].getName(), name, true))
                        nCount++;
                }
                return nCount;
            }

            public Voce getVoceByName(string nomeVoce)
            {
                int i = priv_getVoceIndexByName(nomeVoce);
                if (i == -1)
                    return null;
                return vociList[i];
            }

            public Voce getVoceByIndex(int i)
            {
                if (i < 0)
                    return null;
                if (i >= vociList.Count)
                    return null;
                return vociList[i];
            }

            /// <summary>
            /// Linear search with an exact, case-sensitive comparison. Returns -1 when the name is
            /// absent.
            /// </summary>
            private int priv_getVoceIndexByName(string nomeVoce)
            {
                int q = vociList.Count;
                for (int i = 0; i < q; i++)
                {
                    if (vociList[i].getName() == nomeVoce)
                    {
                        return i;
                    }
                }
                return -1;
            }

            public void setAllSectionIsAQuestion()
            {
                bAllSectionIsAQuestion = true;
            }

            public bool isAllSectionAQuestion()
            {
                return bAllSectionIsAQuestion;
            }

            /// <summary>
            /// Depth-first search. Returns true if this section is wholly unknown, if any field
            /// here is exactly "?", or if any descendant reports the same.
            /// </summary>
            public bool hasAnyQuestionMark()
            {
                if (isAllSectionAQuestion())
                    return true;
                int q = vociList.Count;
                for (int i = 0; i < q; i++)
                {
                    if (vociList[i].isAQuestion())
                        return true;
                }
                int q1 = subsectionList.Count;
                for (int s = 0; s < q1; s++)
                {
                    if (subsectionList[s].hasAnyQuestionMark())
                        return true;
                }
                return false;
            }

            /// <summary>
            /// A wholly unknown section answers false at once, without looking at its children.
            /// Otherwise any field other than "?", here or in any descendant, makes it true. A
            /// section with no fields and no children answers false.
            /// </summary>
            public bool hasAnyValorizedField()
            {
                if (isAllSectionAQuestion())
                    return false;
                int q = vociList.Count;
                for (int i = 0; i < q; i++)
                {
                    if (!vociList[i].isAQuestion())
                        return true;
                }
                int q1 = subsectionList.Count;
                for (int s = 0; s < q1; s++)
                {
                    if (subsectionList[s].hasAnyValorizedField())
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Consumes reader nodes after this section's start tag until an end tag whose name
            /// matches this section's name (ignoring case). Children are built by recursive calls
            /// on the same reader, and each call returns when its own element closes. The returned
            /// text gathers the error messages of nested calls; empty text means no error. On an
            /// exception the reader is closed and the message is returned as text instead of being
            /// thrown.
            /// </summary>
            public string parseXML(XmlReader xmlReader)
            {
                // el informe es vacuo
                string rapporto = "";
                try
                {
                    while (xmlReader.Read())
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                {
                                    string name1 = xmlReader.Name.Trim();
                                    // Default index for the new child: the number of children with
                                    // the same name that already exist.
                                    int szcount = countSubsectionByName(name1);
                                    if (String.Compare(name1, "VMCSel", true) == 0)
                                    {
                                        if (xmlReader.HasAttributes)
                                        {
                                            // A missing or non-numeric S leaves 0. Any value
                                            // outside 1..NUM_MAX_SELECTIONS keeps the count-based
                                            // index. For example, S="3" gives arrayIndex 2.
                                            int iVMCSel = 0;
                                            try { 
                                                iVMCSel = Int32.Parse(xmlReader.GetAttribute("S")); 
                                            } 
                                            catch { }
                                            if ((iVMCSel >= 1)&&(iVMCSel <= VMCConfig.NUM_MAX_SELECTIONS))
                                            {
                                                // per VMCSel la fonte del file ha l'indice 1-based.
                                                // il quasi tutto il resto hlene numerose "sem" e "slot" sono 0-based.
                                                // e io volevo rendere array sia semplici "sem" ma anche "VMCSel".
                                                szcount = iVMCSel - 1;
                                            }
                                        }
                                    }
                                    // The child parses its whole subtree from the shared reader
                                    // before this loop continues, so its fields and children are
                                    // complete when the call returns.
                                    Section nuovaSezione = addSubsection(name1, szcount);
                                    rapporto += nuovaSezione.parseXML(xmlReader);
                                }
                                break;
                            case XmlNodeType.EndElement:
                                string name2 = xmlReader.Name.Trim();
                                // Only the end tag of this section stops the loop. End tags with
                                // other names are passed over.
                                if (0 == String.Compare(name2, getName(), true))
                                {
                                  return rapporto;
                                }
                                break;
                            case XmlNodeType.Text:
                                // The text is trimmed, so a "?" surrounded by whitespace still
                                // marks the whole section.
                                string text = xmlReader.Value.Trim();
                                // se c'è un punto di domanda come valore allora tutta la sezione è un /**  **/ !!!
                                if (text == "?")
                                {
                                    setAllSectionIsAQuestion();
                                }
                                else
                                {
                                    // Each text node is parsed on its own, and its fields add to
                                    // those already read. A name that repeats across text nodes
                                    // therefore also builds an array.
                                    rapporto += priv_doParseText(text);
                                }
                                break;
                            case XmlNodeType.Attribute:
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (xmlReader != null)
                        xmlReader.Close();
                    return "Exception " + e.Message;
                }
                return rapporto;
            }

            /// <summary>
            /// The accepted grammar is a run of name = value ; entries. A name starts with a
            /// letter or a digit ("24H"), and a value is a quoted string, "?" or unsigned digits. The first error
            /// stops parsing and returns a message with its position. Running out of text in the
            /// middle of an entry just ends the loop without an error.
            /// </summary>
            private string priv_doParseText(string sXML)
            {
                // el informe es vacuo
                string informe = "";
                // For 'a = 5; b="x";' the loop reads the name a, skips spaces, finds '=', reads
                // the digits 5, finds ';' and stores a=5. It then does the same for b with the
                // value x. Error positions are offsets into this trimmed text.
                int i = 0;
                int n = sXML.Length;

                // su sono ammessi "nome" "=" "valore";  dove valore può essere "...", ? o <numero>

                while (i < n)
                {
                    // skip spazi.
                    if (!DA2Parser.skipSpazi(ref sXML, ref i, n))
                        break;
                    // ora sò che ho ancora qualcosa. l'ultima cosa vista è iniziata nella posizione i
                    int i_start = i;
                    char ch = sXML[i];
                    if (((ch >= 'a') && (ch <= 'z')) ||
                       ((ch >= 'A') && (ch <= 'Z')) ||
                       ((ch >= '0') && (ch <= '9')))
                    {
                        // ok continuo a macinare caratteri finchè non trovo uno spazio, oppure "="
                        i++;
                        // The name runs up to the first space or '='. Any other character,
                        // including ';' or a quote, becomes part of the name.
                        for (; i < n; i++)
                        {
                            ch = sXML[i];
                            if ((ch == ' ') || 
                                (ch=='='))
                                break;
                            // e tanto salta fuori un errore anche tra poco a "skipSpazi()"
                        }
                        string nome = sXML.Substring(i_start, i - i_start);

                        // skip spazi.
                        if (!DA2Parser.skipSpazi(ref sXML, ref i, n))
                            break;
                        ch = sXML[i];
                        if (ch != '=')
                        {
                            return "error parsing section " + getName() +
                                " @" + i.ToString() + ": expected [=], found [" + ch + "]\n";
                        }

                        // ok trovato "="
                        i++;
                        //
                        // skip spazi.
                        if (!DA2Parser.skipSpazi(ref sXML, ref i, n))
                            break;
                        ch = sXML[i];
                        string valore = "";
                        if (ch == '"')
                        {
                            if (!DA2Parser.extractString(ref sXML, ref i, n, ref valore))
                            {
                                return "error parsing section " + getName() +
                                    " @" + i.ToString() + ": expected a string\n";
                            }
                        }
                        else if (ch == '?')  // c'è un punto di domanda al posto del numero
                        {
                            // The '?' is taken on its own, so only spaces and a ';' may follow it.
                            valore = "?";
                            i++;

                        }
                        else
                        {
                            // Any other value must start with a digit. A sign, a letter or a
                            // decimal point here produces the number error.
                            if (!DA2Parser.extractNumber(ref sXML, ref i, n, ref valore))
                            {
                                return "error parsing section " + getName() +
                                    " @" + i.ToString() + ": expected a number\n";
                            }
                        }

                        //
                        // skip spazi.
                        if (!DA2Parser.skipSpazi(ref sXML, ref i, n))
                            break;
                        ch = sXML[i];
                        if (ch != ';')
                        {
                            return "error parsing section " + getName() +
                                " @" + i.ToString() + ": expected [;], found [" + ch + "]\n";
                        }

                        // ok trovato ";"
                        i++;

                        // Has the same effect as addVoce, which also appends to an existing name.
                        Voce s = getVoceByName(nome);
                        if (s == null)
                        {
                            addVoce(nome, valore);
                        }
                        else
                        {
                            // se c'è ga una voce, allora devo trasformarla in un array!!
                            s.addValueAndTransformToArray(valore);
                        }

                    }
                    else
                    {
                        // Any other first character ends parsing with this error. Entries stored
                        // before this point are kept.
                        return "error parsing section " + getName()
                            + " @" + i.ToString() + ": expected a letter, found [" + ch + "]\n";
                    }
                }
                // Every error returns early, so reaching this line means the whole text was
                // accepted.
                return informe;
            }

            // ritorna rapporto degli updates
            public string updateMeWithThisOne(Section theOtherSec)
            {
                // Copies every known field of theOtherSec over the matching field here, replacing
                // whole values including arrays. Fields that are "?" or absent in theOtherSec are
                // left alone. No step adds text of its own, so the report stays empty.
                string rapporto = "";
                int num = theOtherSec.getNumVoci();
                for (int i = 0; i < num; i++)
                {
                    Voce s = theOtherSec.getVoceByIndex(i);
                    // Only a field whose whole value is "?" is skipped. An array that contains "?"
                    // items is copied as it is.
                    if (s.isAQuestion())
                        continue;
                    Voce myLocal = getVoceByName(s.getName());
                    if (myLocal == null) // non c'è ga. ora ce starà.
                    {
                        addVoce(s.getName(), s.getValueAsString());
                    }
                    else
                    {
                        // Uses replaceValue rather than addVoce, so the other value overwrites the
                        // local one instead of being appended as an array item.
                        myLocal.replaceValue(s.getValueAsString());
                    }
                }
                num = theOtherSec.getNumSubsection();
                for (int s = 0; s < num; s++)
                {
                    Section otherSubsection = theOtherSec.getSubsectionByIndex(s);
                    // Children that are wholly unknown or hold only "?" fields are skipped, so
                    // they neither create nor change anything here.
                    if (otherSubsection.hasAnyValorizedField())
                    {
                        // devo trovare la sezione in mio possesso.
                        // anbd devo trovare una subsection con stesso nome e stesso index in array, se c'è array!
                        Section mySubsection = findSubsectionByName(otherSubsection.getName() ,otherSubsection.arrayIndex);
                        if (mySubsection == null)
                        {
                            mySubsection = addSubsection(otherSubsection.getName(), otherSubsection.arrayIndex);
                        }
                        rapporto +=  mySubsection.updateMeWithThisOne(otherSubsection);
                    }
                }
                return rapporto;
            }

            // ritorna rapporto
            public string resolveQuestionMarkUsingThisOne(Section theOtherSec)
            {
                // Fills the unknowns in this tree from theOtherSec and never changes theOtherSec.
                // A wholly unknown section copies all known fields and all children. Otherwise
                // only the fields that are "?" are resolved, and children are matched by name and
                // arrayIndex.
                string rapporto = "";
                int num;
                if (isAllSectionAQuestion())
                {
                    num = theOtherSec.getNumVoci();
                    for (int i = 0; i < num; i++)
                    {
                        Voce other = theOtherSec.getVoceByIndex(i);
                        if (other.isAQuestion())
                            continue;
                        // sczriviamoci local pari pari cosa credi?
                        addVoce(other.getName(), other.getValueAsString());
                    }
                    num = theOtherSec.getNumSubsection();
                    for (int i = 0; i < num; i++)
                    {
                        Section other = theOtherSec.getSubsectionByIndex(i);
                        // ora prendiamogli tutto.
                        Section me = addSubsection(other.getName(), other.getArrayIndex());
                        // Marking the new child wholly unknown makes the recursive call take this
                        // same branch, so the other subtree is copied in full, except for its "?"
                        // fields.
                        me.setAllSectionIsAQuestion();
                        // devo propagare la domanda nei sotto-livelli.
                        rapporto += me.resolveQuestionMarkUsingThisOne(other);
                    }
                }
                else
                {
                    // c'è uno o più punti di domanda qui e là.
                    num = getNumVoci();
                    for (int q = 0; q < num; q++)
                    {
                        Voce me = getVoceByIndex(q);
                        if (me.isAQuestion())
                        {
                            Voce other = theOtherSec.getVoceByName(me.getName());
                            // A name absent from the other section defaults to "0". A name that is
                            // also "?" there stays "?".
                            if (other == null)
                            {
                                // se non c'è immagino se ne sia proprio sfrega i zebedei ok.
                                me.replaceValue("0");
                            }
                            else if (!other.isAQuestion())
                            {
                                me.replaceValue(other.getValueAsString());
                            }
                        }
                    }

                    // ci dobbiamo portà dietro anche gli array indexes nella frasca che guardiamò =)
                    num = getNumSubsection();
                    for (int q = 0; q < num; q++)
                    {
                        Section me = getSubsectionByIndex(q);
                        // Children with no counterpart of the same name and arrayIndex keep their
                        // "?" values.
                        Section other = theOtherSec.findSubsectionByName(me.getName() ,me.getArrayIndex());
                        if (other != null)
                        {
                            rapporto += me.resolveQuestionMarkUsingThisOne(other);
                        }
                    }
                }

                return rapporto;
            }

            // gets a DA2Settings XML
            public string getDA2AsXMLString(bool bWriteExplicitSelNumberAttribute, string aCapo, int livello)
            {
                // Builds this section's element and, recursively, those of its children. It
                // returns empty text when nothing is written inside, so empty and all-"?" branches
                // disappear from the output. livello is the depth: the root (0) gets aCapo after
                // its start tag, depth 1 is indented by two spaces and followed by aCapo, and
                // deeper elements are written inline.
                string r = "";
                string inner = "";
                for (int i = 0; i < vociList.Count; i++)
                {
                    Voce s = vociList[i];
                    if (!s.isAQuestion())
                    {
                        if (s.isArray())
                        {
                            // If any non-blank item is not all digits, every item is written
                            // quoted, with "?" items becoming empty strings. Otherwise every item
                            // is written bare, with blank or "?" items becoming 0. For example,
                            // "1§?§3" gives a=1;a=0;a=3; and "1§x" gives a="1";a="x";.
                            string[] checker = s.getValueAsString().Split(ARRAY_SEP);
                            // se c'è anche una sola vocina non numerica, allora l'intero array va forzato ad essere un array TEXT e non numerico!
                            bool bTextOption = false;
                            for (int ii = 0; ii < checker.Length; ii++)
                            {
                                string sss = checker[ii].Trim();
                                if (sss == "")
                                    continue;
                                if (!isANumber(sss))
                                {
                                    bTextOption = true;
                                    break;
                                }
                            }

                            for (int ii = 0; ii < checker.Length; ii++)
                            {
                                string ilsuo = checker[ii].Trim();
                                
                                if (bTextOption)
                                {
                                  if (ilsuo=="?")
                                    ilsuo = ""; // come dire, tra 2 ' '.
                                  inner += s.getName() + "=\"" + escapeXmlText(ilsuo) + "\";";
                                }
                                else
                                {
                                    // e se civole 0, donamolo =)
                                    if ((ilsuo == "")||(ilsuo=="?"))
                                        ilsuo = "0";  // DONAMOLO
                                    inner += s.getName() + "=" + ilsuo + ";";
                                }
                            }
                        }
                        else
                        {
                            // A single value is written bare only when extractNumber could read it
                            // back as it is. Any other value is quoted and escaped.
                            if (s.isANumber())
                                inner += s.getName() + "=" + s.getValueAsString() + ";";
                            else
                                inner += s.getName() + "=\"" + escapeXmlText(s.getValueAsString()) + "\";";
                        }
                    }
                }
                for (int i = 0; i < getNumSubsection(); i++)
                {
                    // Children are written in the order they were added, and children that produce
                    // empty text are dropped.
                    string xmlCmd = subsectionList[i].getDA2AsXMLString(bWriteExplicitSelNumberAttribute, aCapo, livello + 1);
                    if (xmlCmd != "")
                        inner += xmlCmd;
                }
                string nameStart = getName();
                string nameEnd = nameStart;
                bool bAddme = false;
                if (inner != "")
                    bAddme = true;
                // This comparison is case-sensitive, unlike parsing. With the flag set, a
                // non-empty VMCSel gets its 1-based S attribute back as arrayIndex + 1 (index 2
                // writes S="3"). The end tag keeps the bare name.
                if (String.Compare(nameStart, "VMCSel") == 0)
                {
                    if ((bWriteExplicitSelNumberAttribute)&&(inner!=""))
                    {
                        int selIndex = getArrayIndex() + 1;
                        nameStart = "VMCSel S=\"" + selIndex.ToString() + "\"";
                    }
                }

                if (bAddme)
                {
                    if (livello == 1)
                      r += "  ";
                    r += "<" + nameStart + ">";
                    if (livello < 1)
                        r += aCapo;
                    r += inner + "</" + nameEnd + ">";
                    if ((livello>0)&&(livello<2))
                      r += aCapo;
                }

                return r;
            }

        }

        //
        //  DA2Parser.class
        //
        private Section root = null;

        public DA2Parser()
        {
            reset();
        }

        public void reset()
        {
            root = null;
        }

        /// <summary>
        /// Loads the file once as an XmlDocument only to check the name of the document element. It
        /// then reads the file again from the start with a streaming reader that builds the tree.
        /// Errors come back as text rather than exceptions; empty text means success.
        /// </summary>
        public string parseXMLFromFile(string filename)
        {
            if (!File.Exists(filename))
                return "File not found " + filename;

            string rapporto = "";
            try
            {
                XmlDocument xdoc = new XmlDocument();
                // A null resolver keeps external DTDs and entities from being fetched while
                // loading.
                xdoc.XmlResolver = null;
                xdoc.Load(filename);
                XmlNode node = xdoc.DocumentElement;
                // This check is exact and case-sensitive, whereas priv_doParseXML matches the tag
                // while ignoring case.
                if (node.Name != "quaradexVMCSettings") 
                   return "tag not found <quaradexVMCSettings>";

                using (XmlTextReader textReader = new XmlTextReader(filename))
                {
                    textReader.XmlResolver = null;
                    rapporto = priv_doParseXML(textReader);
                    textReader.Close();
                }

            }
            catch (Exception e)
            {
                return "Exception " + e.Message;
            }
            return rapporto;
        }

        public string parseXMLFromString(string xml) 
        {
            string rapporto = "";
            // When the exact root start tag is missing, it is inserted right after the XML
            // declaration, replacing whatever lies between the declaration and the next '<'. For
            // example, "<?xml ...?>\n<a>" becomes "<?xml ...?>" followed by the root tag and then
            // "<a>". Text without a declaration is rejected.
            if (xml.IndexOf("<quaradexVMCSettings>")<0)
            {
                // ok aggiungiamoci il tag
                int i = xml.IndexOf("?>");
                if (i < 0)
                    return "unable to find <?...?> tag";
                i += 2;
                int j = xml.IndexOf("<", i);
                if (j < 0)
                    return "no valid tag found after <?...?>";
                xml = xml.Substring(0, i) + "<quaradexVMCSettings>" + xml.Substring(j);
            }
            Globals.DEBUGMSG("DA2Parser::parseXMLFromString() => " + xml);

            // The XmlDocument check parses the string itself. The StringReader is read only by the
            // XmlReader afterwards, so it is still at the start when the tree is built.
            using (StringReader sr = new StringReader(xml))
            {
                try
                {

                    XmlDocument xdoc = new XmlDocument();
                    xdoc.XmlResolver = null;
                    xdoc.LoadXml(xml);
                    XmlNode node = xdoc.DocumentElement;
                    if (node.Name != "quaradexVMCSettings")
                        return "tag not found <quaradexVMCSettings>";

                    using (XmlReader xmlReader = XmlReader.Create(sr))
                    {
                        rapporto = priv_doParseXML(xmlReader);

                        xmlReader.Close();
                    }
                }
                catch (Exception e)
                {
                    return "Exception " + e.Message;
                }

            }
            return rapporto;
        }


        /// <summary>
        /// Everything before the first quaradexVMCSettings element, matched ignoring case, is
        /// skipped. The previous root is replaced only when that element is found.
        /// </summary>
        protected string priv_doParseXML(System.Xml.XmlReader xmlReader)
        {
            try
            {
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            string name1 = xmlReader.Name.Trim();
                            // The tree is replaced only here, at the first matching start tag. On
                            // any earlier return the previous root stays in place.
                            if (0 == String.Compare(name1, "quaradexVMCSettings", true))
                            {
                                root = new Section("quaradexVMCSettings", 0);
                                return root.parseXML(xmlReader);
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                if (xmlReader != null)
                    xmlReader.Close();
                return "Exception " + e.Message;
            }
            // Reached when the reader ends without ever meeting that element.
            return "TAG <quaradexVMCSettings> not found";
        }


        /// <summary>
        /// These entry points all dereference root, so a successful parse must come first.
        /// </summary>
        public bool hasAnyQuestionMark()
        {
            return root.hasAnyQuestionMark();
        }


        public bool hasAnyValorizedField()
        {
            return root.hasAnyValorizedField();
        }

        public string updateMeWithThisOne(DA2Parser theOtherDA2)
        {
            // Both instances must already have parsed. The other tree is only read, never changed.
            return root.updateMeWithThisOne(theOtherDA2.root);
        }

        public string resolveQuestionMarkUsingThisOne(DA2Parser theOtherDA2)
        {
            return root.resolveQuestionMarkUsingThisOne(theOtherDA2.root);
        }

        public string getDA2AsXMLString(bool bWriteExplicitSelNumberAttribute, string aCapo)
        {
            // Starting at depth 0 makes the root element place aCapo after its start tag. An empty
            // tree yields empty text with no declaration.
            string result = root.getDA2AsXMLString(bWriteExplicitSelNumberAttribute, aCapo, 0);
            if (result != "")
                result = "<?xml version=\"1.0\" encoding=\"utf-16\"?>" + aCapo + result;
            return result;
        }


    }

}
