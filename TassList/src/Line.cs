using System.Collections.Generic;

namespace TassList
{
    /// <summary>
    /// A class to represent a line of a TASS Source list
    /// Parses out each part of the line
    /// 
    /// The colums in a list file are as follows:-
    /// 0x0a         NN333    >C1D0 0A20    E0D0          SBC    #32     
    /// ^^ ^^         ^^^     ^^ ^^ ^^ ^^    ^^^^          ^^^    ^^^     
    /// ^'line#       '''     ^'op code*     '''':=address ^^^^   ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    ///   ^'col7      ^^'listline:filenumber*                     '''':=source code line as it was in the source
    ///                ''''path                                    (portions before a tab have been removed)
    /// </summary>
    public class Line
    {
        public string [] parts { get; set; }                    // The parts that make up the line (space removed)
        public int listLineNumber { get; set; }                 // The line of the List file
        public int sourceLineNumber { get; set; }               // the line out of the source they are currently under
        public int sourceFileNumber { get; set; }               // (>Fxxxx) the filenumber to find the filename (Fxxxx in the source)
        public int address { get; set; }                        // the in ram address of the op co.
        public string monitor { get; set; }                     // monitor code line
        public string monitorCode { get; set; }                 // the hex for the monitor code
        public string source { get; set; }                      // the actual code line
        public int classificationFlags { get; set; }            // the Parser.kLineType* flags of the line
        public string original { get; set; }                    // the line as read from the list file
    }
}
