/*
 * Converts an SRT subtitle file into one line per sentence for outside correction, then maps the
 * corrected sentences back onto the original subtitle lines and writes a new SRT. The normal order
 * of calls is: construct with a file name, set eventInfo and traitement, call parsing(), then
 * ecrireDansTxt(), then compareFromFile() once the .txt has been edited, and finally export().
 * parsing() fills SousTitre blocks whose RichString lines are shared by reference with the
 * sentence builder, which stamps each line with its sentence text and index. compareFromFile()
 * pairs each sentence with a corrected line by Levenshtein similarity. SousTitre.assignCorrection
 * then cuts the matching slice of that corrected sentence for each subtitle line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SrtLib
{
    /// <summary>
    /// Owns the parsed subtitles, the sentence list derived from them, and the file names and
    /// encoding used for every read and write.
    /// </summary>
    public class SubtitleFile
    {
        /// <summary>
        /// States of the line-by-line SRT reader: number line, then timecode line, then text lines
        /// until a blank line.
        /// </summary>
        private enum etatParsing { STOP, ATTENTE_SUBNUM, ATTENTE_TIMESTAMP, ATTENTE_TEXTE };


        /// <summary>
        /// One entry per sentence, and its index equals RichString.line for every line of that
        /// sentence, which testerLignesQuickly depends on.
        /// </summary>
        public List<string> listePhrases;
        /// <summary>
        /// Invoked without a null check in parsing(), parseFile() and export(), so it must be
        /// assigned before those calls.
        /// </summary>
        public afficherInformation eventInfo;
        /// <summary>
        /// Progress callback: state 1 reports line matching and state 2 reports correction
        /// assignment.
        /// </summary>
        public avancementTraitement traitement;
        /// <summary>
        /// Set by parsing() from the file's byte-order mark and reused for the .txt and for the
        /// exported SRT.
        /// </summary>
        public Encoding encodage;

        public List<SousTitre> liste { get; set; }
        public string fileName { get; private set; }
        public string fileNameTxt { get; private set; }
        /// <summary>
        /// Target of both export() and exportOriginal(), so either one overwrites the other's
        /// output.
        /// </summary>
        public string fileNameCorrected { get; set; }

        public SubtitleFile()
        {
            encodage = Encoding.Default;
        }

        /// <summary>
        /// The name must contain a '.', because LastIndexOf would return -1 and Substring would
        /// throw; for "film.fr.srt" this gives "film.fr.txt" and "film.fr_corrige.srt".
        /// </summary>
        public SubtitleFile(string fileName)
        {
            this.fileName = fileName;
            this.fileNameTxt = fileName.Substring(0, fileName.LastIndexOf('.')) + ".txt";
            this.fileNameCorrected = fileName.Substring(0, fileName.LastIndexOf('.')) + "_corrige.srt";
            this.liste = new List<SousTitre>();
            this.listePhrases = new List<string>();
        }

        /// <summary>
        /// parseFile must run before parseSentences, because sentences are built from the
        /// RichString lines that parseFile creates.
        /// </summary>
        public void parsing()
        {
            //Lire le fichier pour y extraire les sous titres et les phrases|
            eventInfo(string.Format("Chargement du fichier {0} ...", this.fileName));

            //Lecture du fichier format srt
            parseFile();

            //Extraction des lignes des sous titres
            parseSentences();

            eventInfo(liste.Count + " sous titres chargés");
            eventInfo("Encoding par default du système: " + Encoding.Default.EncodingName);
            eventInfo("Encoding detecté: " + encodage.EncodingName);


        }

        /// <summary>
        /// Any exception during reading, including a missing file, is reported through eventInfo,
        /// and the subtitles read before the error stay in liste.
        /// </summary>
        private void parseFile()
        {
            // Starting a new list lets parsing() be called again without keeping old subtitles.
            if (this.liste.Count != 0)
            {
                this.liste = new List<SousTitre>();
            }
            etatParsing etat = etatParsing.STOP;
            try
            {
                encodage = Utils.getEncoding(fileName);
                StreamReader reader = new StreamReader(this.fileName, encodage);
                string lecture = reader.ReadLine();
                etat = etatParsing.ATTENTE_SUBNUM;
                // The id -1 placeholder stops anything from being added to liste until a real
                // number line has been read.
                SousTitre st = new SousTitre(-1);
                while (lecture != null)
                {
                    int length = lecture.Length;
                    // A line that fails Convert.ToInt16 throws and is ignored, and the state stays
                    // the same, so stray lines between blocks are skipped until a number line is
                    // found.
                    if (etat == etatParsing.ATTENTE_SUBNUM)
                    {
                        try
                        {
                            int currentSubNum = Convert.ToInt16(lecture);
                            // A new number closes the previous block, so each subtitle is added
                            // only when the next one starts.
                            if (st.id >= 0)
                            {
                                this.liste.Add(st);
                            }
                            st = new SousTitre(currentSubNum);
                            st.eventInfo += new afficherInformation(eventInfoSub);

                            etat = etatParsing.ATTENTE_TIMESTAMP;

                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    else if (etat == etatParsing.ATTENTE_TIMESTAMP)
                    {
                        // Lines before the first one containing "-->" are skipped, and the
                        // timecode is stored as raw text.
                        if (lecture.Contains("-->"))
                        {
                            etat = etatParsing.ATTENTE_TEXTE;
                            st.timecode = lecture;
                        }
                    }
                    else if (etat == etatParsing.ATTENTE_TEXTE)
                    {
                        // A blank line ends the block's text, so a block with no blank line before
                        // the next number keeps that number as text.
                        if (length == 0)
                        {
                            etat = etatParsing.ATTENTE_SUBNUM;
                        }
                        else
                        {
                            st.ajouterContenu(lecture);
                        }
                    }
                    lecture = reader.ReadLine();



                }
                reader.Close();
                // The last block has no following number to close it, so it is added here.
                if (st.id >= 0)
                {
                    this.liste.Add(st);
                }



            }
            catch (Exception ex)
            {
                eventInfo("Erreur lors du parsing du srt");
            }
        }

        /// <summary>
        /// Attached to every SousTitre so that its messages reach this file's eventInfo.
        /// </summary>
        public void eventInfoSub(string txt)
        {
            eventInfo(txt);
        }

        /// <summary>
        /// Builds sentences over the subtitle lines in order, so a sentence can span several
        /// blocks; each line gets linePart, line and lineFull, which the matching and assignment
        /// steps use later.
        /// </summary>
        private void parseSentences()
        {
            int lineIndice = 0;
            if (this.listePhrases.Count != 0)
            {
                this.listePhrases = new List<string>();
            }
            // The RichString objects are the same objects held inside each SousTitre, so the
            // values set here are visible through getContent().
            List<RichString> listeRichStrings = new List<RichString>();
            foreach (SousTitre st in this.liste)
            {
                foreach (RichString rs in st.getContent())
                {
                    listeRichStrings.Add(rs);
                }
            }

            string phrase = "";
            // Holds the lines of the sentence still being built, so all of them get the sentence
            // text and index when it closes.
            List<RichString> listeMatches = new List<RichString>();
            for (int i = 0; i < listeRichStrings.Count; i++)
            {
                listeMatches.Add(listeRichStrings[i]);

                // value keeps the trimmed line with its tags, so the check for a "- " dialogue
                // dash below works on the raw line, while contenu is cleaned.
                string contenu = listeRichStrings[i].text.Trim();
                string value = contenu;
                string nextLine = "";
                if (i < listeRichStrings.Count - 1)
                {
                    nextLine = listeRichStrings[i + 1].text;
                }



                // After tags are removed and a leading dash is dropped, linePart is the text this
                // line adds to the sentence, which assignCorrection later searches for in text.
                contenu = Utils.removeFormating(contenu);
                if (contenu.StartsWith("- "))
                {
                    contenu = contenu.Substring(2);
                }
                if (phrase.Length == 0)
                {
                    phrase = contenu;
                }
                else
                {
                    phrase = phrase + " " + contenu;
                }
                listeRichStrings[i].linePart = contenu;



                // The end character is taken from the cleaned text, skipping one closing quote, so
                // "Viens!\"" ends on '!'.
                char c = ' ';
                if (contenu.Length > 0)
                {

                    c = contenu.ToCharArray()[contenu.Length - 1];

                    if (c.Equals('"') && contenu.Length > 1)
                    {
                        c = (contenu.ToCharArray())[contenu.Length - 2];
                    }
                }

                // A line that starts with "- " always closes its sentence, even without end
                // punctuation, so each dialogue reply becomes its own sentence.
                if (c.Equals('.') || c.Equals('?') || c.Equals('!') || value.StartsWith("- "))
                {
                    bool add = false;

                    if (nextLine.Length > 0)
                    {
                        // The sentence stays open only if the line ends with "..." (or "...\""),
                        // does not start with a dash, and the next raw line begins with a
                        // character that ToUpper changes; for example "Je pensais..." followed by
                        // "que non." continues, while a next line starting with a capital, a space
                        // or '<' closes it.
                        if (value.StartsWith("- ") || ((!contenu.EndsWith("...") && !contenu.EndsWith("...\"")) || nextLine.ToCharArray()[0].ToString().ToUpper().Equals(nextLine.ToCharArray()[0].ToString())))
                        {
                            add = true;
                        }
                    }
                    else
                    {
                        add = true;
                    }
                    if (add)
                    {
                        listePhrases.Add(phrase);
                        foreach (RichString match in listeMatches)
                        {
                            match.lineFull = phrase;
                            match.line = lineIndice;
                        }
                        listeMatches = new List<RichString>();
                        listeRichStrings[i].line = lineIndice;
                        listeRichStrings[i].lineFull = phrase;

                        lineIndice++;
                        phrase = "";
                    }
                }
            }
            // Text left after the last line becomes a final sentence, which keeps the current
            // lineIndice.
            if (phrase.Length > 0)
            {
                int j = listeRichStrings.Count - 1;
                listePhrases.Add(phrase);
                foreach (RichString match in listeMatches)
                {
                    match.lineFull = phrase;
                    match.line = lineIndice;
                }
                listeRichStrings[j].line = lineIndice;
                listeRichStrings[j].lineFull = phrase;
            }
        }

        /// <summary>
        /// Writes one sentence per line, so line i of the .txt matches listePhrases[i].
        /// </summary>
        public void ecrireDansTxt()
        {
            Utils.ecrire(this.fileNameTxt, this.listePhrases, encodage);
        }

        /// <summary>
        /// Requires parsing() and the edited .txt, since it reads fileNameTxt with encodage and
        /// uses the line, lineFull and linePart values set by parseSentences.
        /// </summary>
        public void compareFromFile()
        {
            if (eventInfo != null)
            {
                eventInfo("Démarrage de la comparaison");
            }

            List<string> vals = new List<string>();
            StreamReader reader = new StreamReader(this.fileNameTxt, encodage);
            string data;
            while ((data = reader.ReadLine()) != null)
            {

                // A null line is kept out of vals, and the other lines get their '?' placeholders
                // turned back into œ or æ words.
                data = Utils.replaceAntidoteErrors(data);
                if (data != null)
                {
                    vals.Add(data);
                }
            }
            reader.Close();

            if (eventInfo != null)
            {
                eventInfo(string.Format("Lignes lues: {0} / On attendait {1} lignes", vals.Count, listePhrases.Count));
            }


            DateTime debut = DateTime.Now;
            int trt = 0;
            // When the counts match, sentence i is paired with line i; when they differ, every
            // line is scored against every candidate line, which costs about subtitle lines × text
            // lines comparisons.
            if (listePhrases.Count == vals.Count)
            {
                eventInfo("Nombre de lignes identiques, assignation automatique de la correction.");
                foreach (SousTitre st in this.liste)
                {
                    // Progress is sent before each subtitle, so with 4 subtitles it reports 0, 25,
                    // 50 and 75.
                    traitement(1, ((double)trt / this.liste.Count) * 100.0);
                    
                    st.testerLignesQuickly(vals);
                    
                    trt++;
                }

            }
            else
            {

                foreach (SousTitre st in this.liste)
                {
                    traitement(1, ((double)trt / this.liste.Count) * 100.0);
                    st.testerLignes(vals);
                    trt++;
                }
            }

            DateTime fin = DateTime.Now;
            fin.Subtract(debut);
            double min = 100.0;
            double max = 0.0;
            foreach (SousTitre st in this.liste)
            {
                foreach (RichString rs in st.getContent())
                {
                    if (rs.matchPct > max)
                    {
                        max = rs.matchPct;
                    }
                    if (rs.matchPct < min)
                    {
                        min = rs.matchPct;
                    }
                }
            }



            // fullCMP and offsetCMP are shared across all subtitles, so a sentence split over
            // several blocks is consumed from left to right.
            string fullCMP = "";
            int offsetCMP = 0;
            trt = 0;
            foreach (SousTitre st in this.liste)
            {
                st.assignCorrection(ref fullCMP, ref offsetCMP);
                traitement(2, ((double)trt / this.liste.Count) * 100.0);
                trt++;
            }
            // The loop reports at most (n-1)/n × 100, so 100 is sent here.
            traitement(2, 100.0);
            DateTime fin2 = DateTime.Now;
            fin2.Subtract(fin);
            eventInfo("Terminé.");

        }

        /// <summary>
        /// Writes each block as id, timecode, corrected lines and a blank separator, and
        /// textCorrected comes from compareFromFile.
        /// </summary>
        public void export()
        {
            List<string> liste = new List<string>();
            foreach (SousTitre st in this.liste)
            {
                liste.Add(st.id + "");
                liste.Add(st.timecode);
                foreach (RichString rs in st.getContent())
                {
                    liste.Add(rs.textCorrected);
                }
                liste.Add("");
            }
            Utils.ecrire(this.fileNameCorrected, liste, encodage);
            eventInfo("Exportation terminée");
        }

        /// <summary>
        /// Same layout as export() but with the original text lines.
        /// </summary>
        public void exportOriginal()
        {
            List<string> liste = new List<string>();
            foreach (SousTitre st in this.liste)
            {
                liste.Add(st.id + "");
                liste.Add(st.timecode);
                foreach (RichString rs in st.getContent())
                {
                    liste.Add(rs.text);
                }
                liste.Add("");
            }
            Utils.ecrire(this.fileNameCorrected, liste, encodage);
            eventInfo("Exportation terminée");
        }

    }

    /// <summary>
    /// Message sink for progress text.
    /// </summary>
    public delegate void afficherInformation(string info);

    /// <summary>
    /// Progress sink: state names the phase and progression is a percentage.
    /// </summary>
    public delegate void avancementTraitement(int state, double progression);

    /// <summary>
    /// One subtitle text line plus its place in the sentence built by parseSentences and the
    /// corrected result.
    /// </summary>
    public class RichString
    {

        /// <summary>
        /// Raw line as read from the SRT, with tags kept.
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// Output line: text with linePart replaced by the matched slice of the corrected sentence.
        /// </summary>
        public string textCorrected { get; set; }
        /// <summary>
        /// The whole sentence this line belongs to, and line is that sentence's index in
        /// listePhrases.
        /// </summary>
        public string lineFull { get; set; }
        /// <summary>
        /// This line's cleaned contribution to lineFull.
        /// </summary>
        public string linePart { get; set; }
        public int line { get; set; }
        /// <summary>
        /// Score of the best corrected candidate, after the position penalty from matchPct.
        /// </summary>
        public double matchPct;
        public string lineFullCorrected;

        public RichString(string text)
        {
            this.text = text;
        }

    }

    public static class Utils
    {
        /// <summary>
        /// Registers the code-page encodings so that Encoding.GetEncoding("Windows-1252") also
        /// works on .NET Core.
        /// </summary>
        static Utils()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Overwrites the file. A write error is printed to the console and thrown again.
        /// </summary>
        public static void ecrire(string fichier, List<string> content, Encoding enc)
        {
            try
            {
                StreamWriter sw = new StreamWriter(fichier, false, enc);
                foreach (string line in content)
                {
                    sw.WriteLine(line);
                }
                sw.Close();

            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Overwrites the file with a single string and rethrows any error without printing it.
        /// </summary>
        public static void ecrire(string fichier, string content, Encoding enc)
        {
            try
            {
                StreamWriter sw = new StreamWriter(fichier, false, enc);
                sw.WriteLine(content);
                sw.Close();

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes "{...}" and then "&lt;...&gt;" spans, trimming after each removal;
        /// "&lt;i&gt;Salut&lt;/i&gt;" becomes "Salut&lt;/i&gt;" and then "Salut".
        /// </summary>
        public static string removeFormating(string line)
        {
            if (line == null)
            {
                return "";
            }


            // Only the first '{' and the first '}' are compared, so when a '}' comes first, as in
            // "a} {b}", the loop stops and later braces stay.
            while (line.Contains("{"))
            {
                if (line.Contains("}"))
                {
                    if (line.IndexOf("}") > line.IndexOf("{"))
                    {
                        string split = line.Substring(0, line.IndexOf("{"));
                        string split2 = line.Substring(line.IndexOf("}") + 1);
                        line = split + split2;
                        line = line.Trim();
                    }
                    else
                    {
                        break;
                    }

                }
                else
                {
                    break;
                }

            }
            // As with braces, a '>' before the first '<' stops the loop.
            while (line.Contains("<") && line.Contains(">"))
            {
                if (line.IndexOf(">") > line.IndexOf("<"))
                {
                    string split = line.Substring(0, line.IndexOf("<"));
                    string split2 = line.Substring(line.IndexOf(">") + 1);
                    line = split + split2;
                    line = line.Trim();
                }
                else
                {
                    break;
                }
            }


            return line;
        }

        /// <summary>
        /// Splits plain lines into sentences with the same end rules as parseSentences, but sets no
        /// RichString values.
        /// </summary>
        public static List<String> toPhraseArray(List<String> contenu)
        {
            List<String> liste = new List<string>();
            string phrase = "";
            for (int i = 0; i < contenu.Count; i++)
            {
                string contenuline = contenu[i].Trim();
                string value = contenuline;
                string nextLine = "";
                if (i < contenu.Count - 1)
                {
                    nextLine = contenu[i + 1];
                }
                contenuline = Utils.removeFormating(contenuline);
                if (contenuline.StartsWith("- "))
                {
                    contenuline = contenuline.Substring(2);
                }
                if (phrase.Length == 0)
                {
                    phrase = contenuline;
                }
                else
                {
                    phrase = phrase + " " + contenuline;
                }

                char c = ' ';
                if (contenuline.Length > 0)
                {

                    c = contenuline.ToCharArray()[contenuline.Length - 1];

                    if (c.Equals('"') && contenuline.Length > 1)
                    {
                        c = contenuline.ToCharArray()[contenuline.Length - 2];
                    }
                }

                if (c.Equals('.') || c.Equals('?') || c.Equals('!') || value.StartsWith("- "))
                {
                    bool add = false;
                    if (nextLine.Length > 0)
                    {
                        if (value.StartsWith("- ") || ((!contenuline.EndsWith("...") && !contenuline.EndsWith("...\"")) || nextLine.ToCharArray()[0].ToString().ToUpper().Equals(nextLine.ToCharArray()[0].ToString())))
                        {
                            add = true;
                        }
                    }
                    else
                    {
                        add = true;
                    }
                    if (add)
                    {
                        liste.Add(phrase);
                        phrase = "";
                    }
                }


            }
            if (phrase.Length > 0)
            {
                liste.Add(phrase);
            }

            return liste;
        }

        /// <summary>
        /// Returns similarity as a percentage: 100 × (1 − edit distance / longer length); "chat"
        /// against "chats" has distance 1 and length 5, which gives 80. The result is between 0 and
        /// 100.
        /// </summary>
        public static double levenshteinMatch(string s, string t)
        {
            if (s == null || t == null)
            {
                return 0.0;
            }
            int n = s.Length;
            int m = t.Length;
            int[,] d = new int[n + 1, m + 1];

            // An empty string, even compared with another empty string, scores 0.
            if (n == 0 || m == 0)
            {
                return 0.0;
            }

            int cost;
            // First row and column are distances from the empty prefix: 0, 1, 2, …
            for (int x = 0; x <= n; d[x, 0] = x++) ;
            for (int y = 0; y <= m; d[0, y] = y++) ;

            for (int i = 1; i <= n; i++)
            {
                for (int y = 1; y <= m; y++)
                {


                    cost = (t.Substring(y - 1, 1) == s.Substring(i - 1, 1) ? 0 : 1);
                    // Cheapest of a deletion, an insertion, or a substitution that is free when
                    // the characters match.
                    d[i, y] = Math.Min(Math.Min(d[i - 1, y] + 1, d[i, y - 1] + 1), d[i - 1, y - 1] + cost);

                }
            }

            int dist = d[n, m];
            int max = s.Length;
            if (t.Length > max)
            {
                max = t.Length;
            }
            double pct = ((1.0 - ((double)dist / max)) * 100.0);

            return pct;
        }

        /// <summary>
        /// Picks an encoding from a byte-order mark in the first four bytes: the UTF-8 mark gives
        /// UTF8, the UTF-16 marks give Unicode or BigEndianUnicode, and anything else gives
        /// Windows-1252. If the file cannot be opened or read, the exception is swallowed and
        /// Windows-1252 is returned.
        /// </summary>
        public static Encoding getEncoding(string CheminFichier)
        {
            Encoding objEncodage = Encoding.GetEncoding("Windows-1252");
            try
            {
                FileStream objFileStream = new FileStream(CheminFichier, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (objFileStream.CanSeek)
                {
                    byte[] arrByte = new byte[4];
                    objFileStream.Read(arrByte, 0, 4);
                    if ((arrByte[0] == 0xEF) && (arrByte[1] == 0xBB) && (arrByte[2] == 0xBF))
                        objEncodage = Encoding.UTF8;
                    else if (((arrByte[0] == 0xFF) && (arrByte[1] == 0xFE)) || ((arrByte[0] == 0) && (arrByte[1] == 0) && (arrByte[2] == 0xFE) && (arrByte[3] == 0xFF)))
                        objEncodage = Encoding.Unicode;
                    else if ((arrByte[0] == 0xFE) && (arrByte[1] == 0xFF))
                        objEncodage = Encoding.BigEndianUnicode;
                    else
                        objEncodage = Encoding.GetEncoding("Windows-1252");

                    objFileStream.Seek(0, SeekOrigin.Begin);
                }
                else
                {
                    objEncodage = Encoding.GetEncoding("Windows-1252");
                }
                objFileStream.Close();
            }
            catch (Exception ex)
            {

            }
            return objEncodage;
        }

        /// <summary>
        /// Version of the assembly that contains this code, as "major.minor.build.revision".
        /// </summary>
        public static string getLibAssemblyVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Rebuilds words that contain œ or æ in lines where the ligature came back as '?',
        /// matching without regard to case; null stays null.
        /// </summary>
        public static string replaceAntidoteErrors(string source)
        {
            if (source == null)
            {
                return null;
            }
            string[] errors = {
                "cœlacanthe",
                "cœlentéré",
                "fœtus",
                "œcuménique",
                "œdème",
                "œdicnème",
                "Œdipe",
                "œnochoé",
                "œnologie",
                "Œnone",
                "œsophage",
                "Phœnix",
                "œstrogène",
                "œstrus",
                "bœuf",
                "chœur",
                "cœur",
                "manœuvre",
                "mœurs",
                "œillet",
                "œil",
                "œuf",
                "œuvre",
                "sœur",
                "nœud",
                "vœu",
                "æquo",
                "vitæ",
                "Lætitia",
                "Œniadæ",

                };
            foreach (string err in errors)
            {
                // Only an entry whose lowercase form has both ligatures comes in here, such as
                // "Œniadæ": each ligature is turned into '?' and the first match in source is
                // replaced by the whole word.
                if (err.ToLower().Contains("æ") && err.ToLower().Contains("œ"))
                {
                    string test = err.Replace("œ", "?");
                    test = test.Replace("æ", "?");
                    test = test.Replace("Œ", "?");
                    test = test.Replace("Æ", "?");
                    int index = source.ToLower().IndexOf(test);
                    if (index >= 0)
                    {
                        string corrected = source.Substring(index, test.Length);
                        string seg1 = source.Substring(0, index);
                        string seg2 = source.Substring(index + test.Length);
                        // A match that is all capitals gets the uppercase word; otherwise the
                        // lowercase word is used.
                        if (corrected.ToUpper().Equals(corrected))
                        {
                            source = seg1 + err.ToUpper() + seg2;
                        }
                        else
                        {
                            source = seg1 + err.ToLower() + seg2;
                        }

                    }

                }
                // Each remaining entry has one ligature to restore: æ if the word contains it,
                // otherwise œ.
                string rep = "œ";
                if (err.Contains("æ") || err.Contains("Æ"))
                {
                    rep = "æ";
                }
                // indexrep is the ligature's position inside the word, used to replace only that
                // character in the match.
                string test2 = err.ToLower().Replace(rep, "?");
                int indexrep = err.ToLower().IndexOf(rep);
                while (source.ToLower().Contains(test2.ToLower()))
                {

                    string carspe = rep;
                    int index = source.ToLower().IndexOf(test2.ToLower());
                    string corrected = source.Substring(index, err.Length);

                    // The match is uppercase only when it equals the uppercase pattern, and then
                    // the capital ligature is used.
                    if (corrected.Equals(test2.ToUpper()))
                    {
                        carspe = carspe.ToUpper();
                    }

                    // For "Mon c?ur" with "cœur": index 4 and indexrep 1 give "Mon c" + "œ" +
                    // "ur". Each pass replaces one '?', so the loop ends when no match is left.
                    string seg1 = source.Substring(0, index + indexrep);
                    string seg2 = source.Substring(index + indexrep + 1);

                    source = seg1 + carspe + seg2;

                }
            }
            return source;
        }

        /// <summary>
        /// Formats milliseconds as an SRT time; 3723456 gives "01:02:03,456".
        /// </summary>
        public static string timecodeToString(int ms)
        {
            TimeSpan s = new TimeSpan(0, 0, 0, 0, ms);
            return string.Format("{0:00}:{1:00}:{2:00},{3:000}", s.Hours, s.Minutes, s.Seconds, s.Milliseconds);
        }
    }

    

    /// <summary>
    /// One SRT block: its number, its raw timecode line, and its text lines as RichString objects.
    /// </summary>
    public class SousTitre
    {



        private List<RichString> contenu;
        public afficherInformation eventInfo;

        public int id { get; private set; }

        public string timecode { get; set; }

        public SousTitre(int id)
        {
            this.id = id;
            this.timecode = "";
            this.contenu = new List<RichString>();
        }

        /// <summary>
        /// Converts the time before " --&gt; " to milliseconds; "00:01:02,500 --&gt; …" gives
        /// 62500. With no arrow, a missing comma or field, or a non-numeric part, it returns -1.
        /// </summary>
        public int getTimeStart()
        {
            int ms = -1;
            if (timecode.Contains(" --> "))
            {
                string debut = timecode.Substring(0, timecode.IndexOf(" --> "));

                String[] split = debut.Split(',');
                if (split.Length > 0)
                {
                    try
                    {
                        int milis = Convert.ToInt32(split[1]);
                        String[] split2 = split[0].Split(':');
                        int secs = Convert.ToInt32(split2[2]);
                        int mins = Convert.ToInt32(split2[1]);
                        int heures = Convert.ToInt32(split2[0]);
                        ms = (heures * 3600 * 1000);
                        ms += (mins * 60 * 1000);
                        ms += (secs * 1000);
                        ms += milis;
                    }
                    catch (Exception ex)
                    {

                    }


                }
            }

            return ms;
        }

        public int getTimeFin()
        {
            int ms = -1;
            if (timecode.Contains(" --> "))
            {
                // Takes the text after the arrow; its leading space is accepted by
                // Convert.ToInt32, and parsing follows getTimeStart.
                string fin = timecode.Substring(timecode.IndexOf(" --> ") + 4);

                String[] split = fin.Split(',');
                if (split.Length > 0)
                {
                    try
                    {
                        int milis = Convert.ToInt32(split[1]);
                        String[] split2 = split[0].Split(':');
                        int secs = Convert.ToInt32(split2[2]);
                        int mins = Convert.ToInt32(split2[1]);
                        int heures = Convert.ToInt32(split2[0]);
                        ms = (heures * 3600 * 1000);
                        ms += (mins * 60 * 1000);
                        ms += (secs * 1000);
                        ms += milis;
                    }
                    catch (Exception ex)
                    {

                    }


                }
            }

            return ms;
        }






        public void ajouterContenu(string content)
        {
            this.contenu.Add(new RichString(content));
        }

        /// <summary>
        /// Returns the list itself, so callers that change its RichString items change this
        /// subtitle.
        /// </summary>
        public List<RichString> getContent()
        {
            return this.contenu;
        }

        /// <summary>
        /// For each line, cuts the slice of lineFullCorrected that corresponds to linePart. fullCMP
        /// and offsetCMP remember which corrected sentence was being consumed and how far, so
        /// consecutive lines of one sentence take successive slices.
        /// </summary>
        public void assignCorrection(ref string fullCMP, ref int offsetCMP)
        {
            foreach (RichString rstring in this.contenu)
            {
                // When the sentence is unchanged, the line is copied and the shared position is
                // reset.
                if (rstring.lineFull.Equals(rstring.lineFullCorrected))
                {
                    rstring.textCorrected = rstring.text;
                    
                    fullCMP = "";
                    offsetCMP = 0;
                    continue;
                }
                int index = rstring.lineFull.IndexOf(rstring.linePart);
                int taille = rstring.linePart.Length;
                double maxMatch = 0;
                String matchingString = "";
                string toExplode = rstring.lineFullCorrected;
                // The offset is reused only when the previous line used the same corrected
                // sentence; otherwise reading starts from its beginning.
                if (fullCMP.Equals(toExplode) && offsetCMP <= toExplode.Length)
                {
                    toExplode = toExplode.Substring(offsetCMP);
                }
                else
                {
                    offsetCMP = 0;
                }
                
                string[] phrase = toExplode.Split(' ');
                
                // The last part of a sentence takes everything left; for "Il est venu | hier soir"
                // corrected to "Il est venu hier soir.", the first line matches "Il est venu", the
                // offset moves to 12, and the second line gets "hier soir.".
                if (rstring.lineFull.EndsWith(rstring.linePart))
                {
                    matchingString = toExplode;
                    maxMatch = 100;
                }
                else
                {
                    // Scores each word prefix of the remaining text, from one word up to all of
                    // them, against linePart and keeps the best one.
                    for (int i = 0; i < phrase.Length; i++)
                    {
                        String test = "";

                        for (int j = 0; j <= i; j++)
                        {
                            test += phrase[j] + " ";
                        }
                        if (test.Length > 0)
                        {
                            test = test.Substring(0, test.Length - 1);
                        }

                        double match = Utils.levenshteinMatch(test, rstring.linePart);
                        // A line ending in a comma loses 40 points against prefixes that don't end
                        // in a comma, which favours cutting at the same comma.
                        if (rstring.linePart.EndsWith(","))
                        {
                            if (!test.EndsWith(","))
                            {
                                match -= 40;
                            }
                        }
                        if (match > maxMatch)
                        {
                            maxMatch = match;
                            matchingString = test;
                        }
                    }

                }

                // If no prefix scores above 0, matchingString stays empty and linePart is removed
                // from the text. Formatting and dashes outside linePart are kept because only
                // linePart is replaced.
                if (rstring.linePart.Length > 0)
                {
                    rstring.textCorrected = rstring.text.Replace(rstring.linePart, matchingString);
                    // The +1 skips the space between this slice and the next one.
                    offsetCMP += matchingString.Length + 1;
                }
                else
                {
                    rstring.textCorrected = rstring.text;
                }
                fullCMP = rstring.lineFullCorrected;

            }
        }

        /// <summary>
        /// Shows "id [timecode]: text" with the lines joined without a separator.
        /// </summary>
        public override string ToString()
        {
            string texte = "";
            foreach (RichString rs in contenu)
            {
                texte += rs.text;
            }
            return string.Format("{0} [{1}]: {2}", id, timecode, texte);
        }

        /// <summary>
        /// Requires vals to have one entry per sentence, because rs.line is used as an index.
        /// </summary>
        public void testerLignesQuickly(List<string> vals)
        {
            foreach (RichString rs in this.contenu)
            {
                rs.lineFullCorrected = vals[rs.line];
                rs.matchPct = this.matchPct(rs, vals[rs.line], rs.line);
            }
        }

        /// <summary>
        /// Keeps the highest score above 0 and stops early at exactly 100; with no positive score,
        /// the corrected sentence is "" and the score is 0.
        /// </summary>
        public void testerLignes(List<string> vals)
        {
            foreach (RichString rs in this.contenu)
            {
                String valCorrected = "";
                double max = 0;

                for (int i = 0; i < vals.Count; i++)
                {
                    double match = matchPct(rs, vals[i], i);

                    if (match > max)
                    {
                        max = match;
                        valCorrected = vals[i];
                    }
                    if (max == 100)
                    {
                        break;
                    }



                }
                rs.matchPct = max;
                rs.lineFullCorrected = valCorrected;
            }
        }

        /// <summary>
        /// Levenshtein similarity of the line's whole sentence with candidate b, reduced by how far
        /// b's index is from the sentence index; for example, 90 at distance 3 gives 84.
        /// </summary>
        public double matchPct(RichString a, string b, int lineNumber)
        {
            string content = a.lineFull;

            double match = Utils.levenshteinMatch(content, b);

            // Candidates under 6 characters lose 5 per line of distance instead of 2, so short
            // lines such as "Oui." are less likely to match far-off sentences.
            if (b.Length < 6)
            {
                match -= (Math.Abs(a.line - lineNumber) * 5);
            }
            else
            {
                match -= (Math.Abs(a.line - lineNumber) * 2);
            }
            return match;
        }





    }
}
