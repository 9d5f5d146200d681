/*
 * Turns one text line of the form file:line:offset:label=value into a Line record, rejoining a
 * Windows drive letter that the colon split would otherwise cut off the file name. The two helpers
 * then classify the parsed value by its first character.
 */
using System;

namespace TassLabels
{
    public class Line
    {
        public string file { get; set; }
        public int lineNum { get; set; }
        public int charOffset { get; set; }
        public string label { get; set; }
        public string value { get; set; }
        public bool fileIsCommandLine { get; set; }
    }

    public class Parser
    {
        public static Line parseLine(string line) {
            // A path like c:\a.a:3:5:x=1 has an extra colon, so it is split into five parts
            // instead of four.
            bool driveLetter = line.Length > 2 && line[1] == ':' && (line[2] == '\\' || line[2] == '/');
            string[] llbits = line.Split(':', driveLetter ? 5 : 4); // the value may hold colons too

            //Handle files under windows
            // eg c:\Programming\C_and_C++\6502\TASM\asm\test_in_a.a
            if (llbits.Length == 5) {
                // Rejoins "c" and "\a.a", then shifts the remaining parts down.
                llbits[0] = llbits[0] + ":" + llbits[1];
                llbits[1] = llbits[2];
                llbits[2] = llbits[3];
                llbits[3] = llbits[4];
            }

            Line tll = new Line();
            tll.file = llbits[0];
            tll.fileIsCommandLine = false;
            if (llbits[0].StartsWith("<")) {
                tll.fileIsCommandLine = true;
            }
            // Int32.Parse throws if either number field is not numeric.
            tll.lineNum = Int32.Parse(llbits[1]);
            tll.charOffset = Int32.Parse(llbits[2]);

            string[] eqbits = llbits[3].Split('=', 2);
            tll.label = eqbits[0].Trim();
            // If the text has no '=', eqbits has one element and this throws
            // IndexOutOfRangeException.
            tll.value = eqbits[1].Trim();

            return tll;
        }

        public static bool isValueAString(Line tll) {
            return tll.value.StartsWith("\"");
        }

        public static bool isValueAnArray(Line tll) {
            return tll.value.StartsWith("(");
        }
    }
}
