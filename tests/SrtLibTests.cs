/*
 * xUnit tests that write a small subtitle file to a fresh temporary folder and load it through
 * SubtitleFile, with a callback that collects messages. They check the parsed subtitles, the
 * detected encoding, the sentence list, the extracted text file and the exported copy. The
 * correction test extracts sentences, overwrites the text file with edited ones, and checks that
 * compareFromFile followed by export puts each edit back into the right subtitle line. The last
 * tests call the Utils timecode and text helpers directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SrtLib;
using Xunit;

namespace SrtLib.Tests
{
    public class SrtLibTests
    {
        /// <summary>
        /// Three subtitles in which a sentence runs across subtitle 1 and 2, dialogue lines start
        /// with dashes, and {\an8} and &lt;i&gt; tags appear, so parsing must strip formatting and
        /// join lines.
        /// </summary>
        private static readonly string[] Srt = {
            "1", "00:00:01,000 --> 00:00:03,000", "{\\an8}Ma sœur, l'été est trés", "",
            "2", "00:00:04,000 --> 00:00:06,000", "beau aujourd'hui.", "- Tu viens, mon cœur?", "- Non.", "",
            "3", "00:00:07,000 --> 00:00:09,000", "<i>Je pense que...</i>", "on va partir.", ""
        };

        /// <summary>
        /// Expected sentences: tags and dashes removed, and lines joined with a space until a
        /// sentence ends.
        /// </summary>
        private static readonly string[] Phrases = {
            "Ma sœur, l'été est trés beau aujourd'hui.", "Tu viens, mon cœur?", "Non.", "Je pense que... on va partir."
        };

        // Windows-1252 for these texts: Latin-1, except that œ is 0x9C.
        private static byte[] Ansi(IEnumerable<string> lignes)
        {
            // Latin1 turns U+009C into the byte 0x9C, so after the Replace every character is one
            // Windows-1252 byte; lines are joined with CRLF.
            return Encoding.Latin1.GetBytes(string.Join("\r\n", lignes).Replace('œ', '\u009C'));
        }

        private static string Ecrire(byte[] contenu)
        {
            // A new GUID folder per call keeps tests from sharing the film.txt and
            // film_corrige.srt files written beside the input.
            string dossier = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dossier);
            string chemin = Path.Combine(dossier, "film.srt");
            File.WriteAllBytes(chemin, contenu);
            return chemin;
        }

        private static SubtitleFile Charger(string chemin, List<string> messages)
        {
            SubtitleFile f = new SubtitleFile(chemin);
            f.eventInfo = messages.Add;
            // Progress is ignored here; only ReprendreLesCorrections records it.
            f.traitement = (etat, progression) => { };
            f.parsing();
            return f;
        }

        [Fact]
        public void ChargerUnSrtWindows1252()
        {
            List<string> messages = new List<string>();
            SubtitleFile f = Charger(Ecrire(Ansi(Srt)), messages);

            Assert.Equal(1252, f.encodage.CodePage);
            Assert.Equal(new[] { 1, 2, 3 }, f.liste.Select(st => st.id));
            Assert.Equal("00:00:04,000 --> 00:00:06,000", f.liste[1].timecode);
            Assert.Equal(new[] { "beau aujourd'hui.", "- Tu viens, mon cœur?", "- Non." }, f.liste[1].getContent().Select(rs => rs.text));
            Assert.Equal(Phrases, f.listePhrases);
            // Each content line keeps the index of its sentence: both lines of the first sentence
            // give 0, the dashed lines give 1 and 2, and both lines of subtitle 3 give 3.
            Assert.Equal(new[] { 0, 0, 1, 2, 3, 3 }, f.liste.SelectMany(st => st.getContent()).Select(rs => rs.line));
            Assert.Contains("3 sous titres chargés", messages);
        }

        [Fact]
        public void ChargerUnSrtUtf8OuAbsent()
        {
            // UTF-8 with a byte order mark and LF line endings must be detected as Encoding.UTF8.
            byte[] utf8 = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(string.Join("\n", Srt))).ToArray();
            string chemin = Ecrire(utf8);
            SubtitleFile f = Charger(chemin, new List<string>());
            Assert.Equal(Encoding.UTF8, f.encodage);
            Assert.Equal(Phrases, f.listePhrases);

            List<string> messages = new List<string>();
            // A missing file does not throw from parsing; it posts an error message and leaves
            // liste empty.
            f = Charger(Path.Combine(Path.GetDirectoryName(chemin), "absent.srt"), messages);
            Assert.Contains("Erreur lors du parsing du srt", messages);
            Assert.Empty(f.liste);
        }

        [Fact]
        public void EcrireLesPhrases()
        {
            string chemin = Ecrire(Ansi(Srt));
            SubtitleFile f = Charger(chemin, new List<string>());
            f.ecrireDansTxt();
            Assert.Equal(Phrases, File.ReadAllLines(Path.ChangeExtension(chemin, ".txt"), f.encodage));
        }

        [Fact]
        public void ExporterLOriginal()
        {
            string chemin = Ecrire(Ansi(Srt));
            SubtitleFile f = Charger(chemin, new List<string>());
            f.exportOriginal();
            // Without corrections, the export reproduces the input lines exactly.
            Assert.Equal(Srt, File.ReadAllLines(Path.Combine(Path.GetDirectoryName(chemin), "film_corrige.srt"), f.encodage));

            f.fileNameCorrected = Path.Combine(Path.GetDirectoryName(chemin), "absent", "film_corrige.srt");
            // A missing target directory makes the write fail with an IOException.
            Assert.ThrowsAny<IOException>(() => f.exportOriginal());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReprendreLesCorrections(bool ligneEnPlus)
        {
            string chemin = Ecrire(Ansi(Srt));
            Charger(chemin, new List<string>()).ecrireDansTxt();
            // Where œ becomes ?, the expected output still has œ, while the very different "Non,
            // jamais." is carried over.
            List<string> corrige = new List<string> { "Ma s?ur, l'été est très beau aujourd'hui.", "Tu viens, mon c?ur?", "Non, jamais.", "Je pense que... on va partir." };
            if (ligneEnPlus)
            {
                // One extra leading sentence shifts every position by one, yet the expected output
                // is unchanged.
                corrige.Insert(0, "Générique.");
            }
            File.WriteAllBytes(Path.ChangeExtension(chemin, ".txt"), Ansi(corrige));

            SubtitleFile f = Charger(chemin, new List<string>());
            List<(int, double)> avancement = new List<(int, double)>();
            f.traitement = (etat, progression) => avancement.Add((etat, progression));
            f.compareFromFile();
            f.export();

            string[] attendu = (string[])Srt.Clone();
            // Only the text changes; {\an8} and the "- " dash come from the original line.
            attendu[2] = "{\\an8}Ma sœur, l'été est très";
            attendu[8] = "- Non, jamais.";
            Assert.Equal(attendu, File.ReadAllLines(Path.Combine(Path.GetDirectoryName(chemin), "film_corrige.srt"), f.encodage));
            Assert.Equal((2, 100.0), avancement.Last());
        }

        [Fact]
        public void CalculerLesTemps()
        {
            SousTitre st = new SousTitre(1);
            st.timecode = "00:01:02,500 --> 00:01:04,000";
            // 1 min 2 s 500 ms is 62500 ms.
            Assert.Equal(62500, st.getTimeStart());
            Assert.Equal(64000, st.getTimeFin());
            st.timecode = "00:01:02,500";
            // Without an end time, both getters return -1.
            Assert.Equal(-1, st.getTimeStart());
            Assert.Equal(-1, st.getTimeFin());
            // 3723004 ms is 1 h 2 min 3 s 4 ms.
            Assert.Equal("01:02:03,004", Utils.timecodeToString(3723004));
        }

        [Fact]
        public void TraiterLeTexte()
        {
            Assert.Equal("Bonjour", Utils.removeFormating("{\\an8}<i>Bonjour</i>"));
            // A lone ">" that opens no tag leaves the whole string, <i> tags included, unchanged.
            Assert.Equal("a > b <i>c</i>", Utils.removeFormating("a > b <i>c</i>"));
            // One edit between words of lengths 4 and 5 scores 80.0.
            Assert.Equal(80.0, Utils.levenshteinMatch("chat", "chats"), 6);
            Assert.Equal(0.0, Utils.levenshteinMatch(null, "chats"));
            Assert.Equal(0.0, Utils.levenshteinMatch("", "chats"));
            Assert.Equal("mon cœur, MON CŒUR", Utils.replaceAntidoteErrors("mon c?ur, MON C?UR"));
            // A line ending in "..." does not end its sentence, so it is joined to the next line.
            Assert.Equal(new[] { "Il fait beau.", "Je pense que... on va partir." }, Utils.toPhraseArray(new List<string> { "Il fait beau.", "Je pense que...", "on va partir." }));
            // Each dashed line is its own sentence, without the dash.
            Assert.Equal(new[] { "Tu viens?", "Non." }, Utils.toPhraseArray(new List<string> { "- Tu viens?", "- Non." }));
        }
    }
}
