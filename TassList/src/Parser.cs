using System;
using System.Linq;

namespace TassList
{
    /// <summary>
    /// A collection of methods used to parse a Tass64 list file formatted for use on the CCGMS Terminal
    /// </summary>
    public class Parser
    {


        /// <summary>
        /// A flag representing an unknown line type
        /// </summary>
        public const int kLineTypeUnknown = 1;

        /// <summary>
        /// A flag representing an empty line line
        /// </summary>
        public const int kLineTypeEmpty = 1<<1;

        /// <summary>
        /// A flag representing a comment line
        /// </summary>
        public const int kLineTypeComment = 1<<2;

        /// <summary>
        /// A flag representing a source declare line
        /// </summary>
        public const int kLineTypeFileDeclare = 1<<3;

        /// <summary>
        /// A flag representing a piece of cpu code
        /// </summary>
        public const int kLineTypeCode = 1<<4;

        /// <summary>
        /// A flag representing an assignment line
        /// </summary>
        public const int kLineTypeAssign = 1<<5;

        /// <summary>
        /// A flag representing data declaration
        /// </summary>
        public const int kLineTypeData = 1<<6;

        /// <summary>
        /// A flag representing a generation of the instruction by the tass program
        /// This is usually something like 'fill', 'byte' etc, not normal code.  the .assert doesn't produce one..
        /// </summary>
        public const int kLineTassGenerated = -1;

        /// <summary>
        /// Indicates that a line has no in ram address
        /// </summary>
        public const int kAddressNotSet = -1;


        /// <summary>
        /// hex string values valid in a TASS source list line
        /// </summary>
        private static readonly char[] addressChars = {'0','1','2','3','4','5','6','7','8','9','a','b','c','d','e','f'};


        /// <summary>
        /// Parses a listFile to a Line object
        /// the line object contains many attributes that are different parts of the lile
        /// The colums in a list file are as follows:-
        /// 0x0a         NN333    >C1D0 0A20    E0D0          SBC    #32     
        /// ^^ ^^         ^^^     ^^ ^^ ^^ ^^    ^^^^          ^^^    ^^^     
        /// ^'line#       '''     ^'op code*     '''':=address ^^^^   ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
        ///   ^'col7      ^^'listline:filenumber*                     '''':=source code line as it was in the source
        ///                ''''path                                    (portions before a tab have been removed)
        ///
        /// 
        /// This function modifies the listLineNumber line in reference to the input
        /// filenum modifies as FXXXX source files are entered
        /// </summary>
        /// <param name="line">The string representing the current line</param>
        /// <param name="listLineNumber">the line in the list file this line is on</param>
        /// <param name="filenum">the current filenumber , this is a pass by reference</param>
        /// <returns></returns>
        public static Line buildAndFilloutTassListLine(string line, int listLineNumber, ref int filenum)
        {
            Line listLine = new Line();
            listLine.original = line;
            listLine.listLineNumber = listLineNumber;
            listLine.parts = line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
            listLine.classificationFlags = 0;
            listLine.sourceFileNumber = filenum;
            listLine.sourceLineNumber = 0;
            classifyLine(listLine);

            if ((listLine.classificationFlags & Parser.kLineTypeFileDeclare) == Parser.kLineTypeFileDeclare)
            {
                filenum = getFilenumFromFileDeclare(listLine); // update the file number
            }

            if ((listLine.classificationFlags & (Parser.kLineTypeCode | Parser.kLineTypeData)) != 0)
            {
                setInRAMAddress(listLine);
            }
            else
            {
                listLine.address = 0;
            }

            if ((listLine.classificationFlags & Parser.kLineTypeCode) != 0)
            {
                int hexPart = listLine.sourceLineNumber > 0 ? 2 : 1; // a line without a line number has one part less
                string idealHex = listLine.parts[hexPart];

                if (isStringMonitorCodeHex(idealHex))
                {
                    // We have a line that includes the code hex
                    listLine.monitor = listLine.parts[hexPart];
                    listLine.monitorCode = listLine.parts[hexPart + 1];
                    listLine.source = listLine.parts[hexPart + 2];
                    if (listLine.parts.Length >= hexPart + 4 && !listLine.parts[hexPart + 3].TrimStart().StartsWith(";"))
                    {
                        listLine.source += "\t" + listLine.parts[hexPart + 3];
                    }
                }
                else
                {
                    // we have a code line without the monitor code part, ie a line evaluated by the 6502
                    listLine.source = listLine.parts[hexPart];
                }
            }

            return listLine;
        }

        /// <summary>
        /// Figures out what type of line it is based on the format it recieves.
        /// </summary>
        /// <param name="line">The line to classify</param>
        private static void classifyLine(Line line)
        {
            if (line.parts.Length == 0)
            {
                line.classificationFlags |= Parser.kLineTypeEmpty;
                return;
            }
            char c = line.original[0];
            switch (c)
            {
                case ';':
                    line.classificationFlags |= Parser.kLineTypeComment;
                    line.sourceFileNumber = 0;
                    line.listLineNumber = Parser.kAddressNotSet;
                    line.address = Parser.kAddressNotSet;
                    return;
                case ':':
                    line.classificationFlags |= Parser.kLineTypeFileDeclare;
                    line.sourceFileNumber = 0;
                    line.listLineNumber = Parser.kAddressNotSet;
                    line.address = Parser.kAddressNotSet;
                    return;
                case '\t':
                    line.listLineNumber = Parser.kAddressNotSet;
                    break;
                case '=':
                    line.classificationFlags |= Parser.kLineTypeAssign;
                    line.sourceFileNumber = Parser.kLineTassGenerated;
                    line.sourceFileNumber = 0;
                    line.address = Parser.kAddressNotSet;
                    return;
                default:
                    int x;
                    Int32.TryParse(line.parts[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out x); // the first parts is the source line number
                    line.sourceLineNumber = x;
                    break;
            }

            string theRestOfLine = line.original.Substring(line.original.IndexOf('\t') + 1);
            c = theRestOfLine[0];
            switch (c)
            {
                case '.':
                    line.classificationFlags |= Parser.kLineTypeCode;
                    break;
                case '>':
                    line.classificationFlags |= Parser.kLineTypeData;
                    break;
                case '=':
                    line.classificationFlags |= Parser.kLineTypeAssign;
                    line.address = Parser.kAddressNotSet;
                    theRestOfLine = theRestOfLine.Substring(theRestOfLine.IndexOf('\t') + 1);
                    while (theRestOfLine.StartsWith("\t")) { theRestOfLine = theRestOfLine.Substring(1); }
                    line.source = theRestOfLine;
                    return;
                case '\t':
                    line.address = Parser.kAddressNotSet;
                    break;
                case ';':
                    line.classificationFlags |= Parser.kLineTypeComment;
                    return;
            }
            theRestOfLine = theRestOfLine.Substring(theRestOfLine.IndexOf('\t') + 1);
            c = theRestOfLine[0];
            if (c == '\t')
            {
                if (line.parts[line.parts.Length - 1].StartsWith(";"))
                {
                    line.classificationFlags |= Parser.kLineTypeComment;
                    return;
                }
                if ((line.classificationFlags & (Parser.kLineTypeCode | Parser.kLineTypeData)) == 0) // if not code or data set to unknown
                {
                    line.classificationFlags |= Parser.kLineTypeUnknown;
                    return;
                }
            }
            else
            {
                // find the monitor parts
                // we could be a data lines, there's no code hex
                int purgeTAB1Pos = theRestOfLine.IndexOf('\t');
                if (purgeTAB1Pos == -1)
                {
                    // this is a data line without bytes specified (such as the .align command)
                    line.monitor = theRestOfLine;
                    return;
                }
                line.monitor = theRestOfLine.Substring(0, purgeTAB1Pos);
                if ((line.classificationFlags & Parser.kLineTypeCode) != 0)
                {
                    // find the code hex on the produced file only, the .assert doesn't produce one
                    //  purge the monitor TAB1 on that bit
                    int MCodeTAB1Pos = theRestOfLine.IndexOf('\t', purgeTAB1Pos);
                    // and any other tabs
                    int MCodeTAB2Pos = MCodeTAB1Pos;
                    while (theRestOfLine[MCodeTAB2Pos] == '\t') { MCodeTAB2Pos++; }
                    MCodeTAB2Pos = theRestOfLine.IndexOf('\t', MCodeTAB2Pos);
                    if (MCodeTAB2Pos > 0)
                    {
                        // did find a tab (the code is a ratio of the space between tabs)
                        line.monitorCode = theRestOfLine.Substring(MCodeTAB1Pos, MCodeTAB2Pos - MCodeTAB1Pos).Trim(); // make sure spaces are removed too
                    }
                    else
                    {
                        // did not find a tab so two are missing, everything is the code hex
                        line.monitorCode = theRestOfLine.Substring(MCodeTAB1Pos).Trim();// make sure spaces are removed too
                    }
                }
                theRestOfLine = theRestOfLine.Substring(purgeTAB1Pos); // the source follows the monitor
            }

            // the rest is the source line, we need to remove all the tabs
            while (theRestOfLine.StartsWith("\t"))
            {
                theRestOfLine = theRestOfLine.Substring(1);
            }
            c = theRestOfLine[0];
            line.source = theRestOfLine;
            if (c == ';')
            {
                // faker.. was source in the classified as a comment
                line.classificationFlags |= Parser.kLineTypeComment;
            }
            if (line.classificationFlags == 0)
            {
                // we haven't been classified, so make user able to filter out both ;comment and code/data
                line.classificationFlags |= Parser.kLineTypeUnknown;
            }
        }

        /// <summary>
        /// A function to tell if the character is a hex value
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private static bool isCharValidTASSHex(char p)
        {
            bool result = false;
            foreach (char addressChar in addressChars)
            {
                if (p == addressChar)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the file number from a file declaraction
        /// </summary>
        /// <param name="line">The line to get the file number from</param>
        /// <returns>The file number from an F5555/D File</returns>
        private static int getFilenumFromFileDeclare(Line line)
        {
            return Int32.Parse(line.parts[0].Substring(1));
        }

        /// <summary>
        /// Gets the filename from a file declaration
        /// </summary>
        /// <param name="line">The line to find the file from</param>
        /// <returns></returns>
        public static string getFilenameFromFileDeclare(Line line)
        {
            string text = line.parts[1];
            int ColonPos = text.IndexOf(':');
            return text.Substring(ColonPos + 1).Trim();
        }

        /// <summary>
        /// Sets the ram address from the hex address column of the line
        /// </summary>
        /// <param name="line">The line to work on</param>
        private static void setInRAMAddress(Line line)
        {
            string addr;
            if (line.sourceLineNumber > 0)
            {
                addr = line.parts[1].Substring(1);
            }
            else
            {
                addr = line.parts[0].Substring(1);
            }
            line.address = Int32.Parse(addr, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Tests a string to see if it is a Monitor string HEX value
        /// </summary>
        /// <param name="hex">The string to test</param>
        /// <returns></returns>
        private static bool isStringMonitorCodeHex(string hex)
        {
            bool result = true;
            int len = hex.Length;

            if (len == 2)
            {
                // e0 for example is the code hex
                result &= isCharValidTASSHex(hex[0]) & isCharValidTASSHex(hex[1]);
            }
            else if (len == 5)
            {
                // e0 f1 (two bytes)
                result &= isCharValidTASSHex(hex[0]) & isCharValidTASSHex(hex[1]);
                result &= (hex[2]==' ');
                result &= isCharValidTASSHex(hex[3]) & isCharValidTASSHex(hex[4]);
            }
            else if (len == 8)
            {
                // f0 f1 f2 (three bytes)
                result &= isCharValidTASSHex(hex[0]) & isCharValidTASSHex(hex[1]);
                result &= (hex[2] == ' ');
                result &= isCharValidTASSHex(hex[3]) & isCharValidTASSHex(hex[4]);
                result &= (hex[5] == ' ');
                result &= isCharValidTASSHex(hex[6]) & isCharValidTASSHex(hex[7]);
            }
            else
            {
                // no other length is a monitor code hex
                return false;
            }
            return result;
        }
    }

}
