/*
 * Command-line entry point that loads the subtitle file named by the second argument and then
 * either writes its sentences to a text file or takes corrected sentences back from that file and
 * exports a corrected subtitle file. Bad arguments return 1.
 */
using System;
using SrtLib;

namespace SrtLib.Example
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "extract" && args[0] != "correct"))
            {
                Console.WriteLine("Usage: extract|correct film.srt");
                return 1;
            }

            SubtitleFile fichier = new SubtitleFile(args[1]);
            fichier.eventInfo = new afficherInformation(Console.WriteLine);
            fichier.traitement = new avancementTraitement((etape, progression) => { });
            // parsing reports its messages through eventInfo, so both callbacks are assigned
            // before it runs.
            fichier.parsing();

            if (args[0] == "extract")
            {
                fichier.ecrireDansTxt();
            }
            else
            {
                fichier.compareFromFile();
                fichier.export();
            }
            return 0;
        }
    }
}
