/*
 * Checks TassList.Parser on single listing lines. In these lines, tab-separated fields hold the
 * source line number, an address with a prefix ('.' for code, '>' for data, '=' for an
 * assignment), the hex bytes, the disassembly and the source text, while ':' starts a file
 * declaration. Each test builds one Line and checks its classification and the fields filled in.
 * The file number is passed by reference and updated by file declarations.
 */
using TassList;
using Xunit;

namespace VICEPDBMakeFunctions.Tests
{
    /// <summary>
    /// Lines as 64tass 1.58 writes them with --line-numbers --verbose-list (from data/demo.lst)
    /// </summary>
    public class TassListParserTests
    {
        /// <summary>
        /// The file number starts at 1 here, which is what sourceFileNumber reports for these
        /// lines.
        /// </summary>
        static Line Parse(string text)
        {
            int filenum = 1;
            return Parser.buildAndFilloutTassListLine(text, 20, ref filenum);
        }

        [Fact]
        public void CodeLineWithHexWithAndWithoutALineNumber()
        {
            var line = Parse("8\t.0815\tbd 30 08\tlda $0830,x\tloop    lda table,x");
            // Without a line number the line starts with a tab, and the other fields still land in
            // the same places.
            var unnumbered = Parse("\t.1000\ta9 01\t\tlda #$01\tstart   lda #1");

            Assert.Equal(Parser.kLineTypeCode, line.classificationFlags);
            Assert.Equal(0x0815, line.address);
            Assert.Equal(8, line.sourceLineNumber);
            Assert.Equal(1, line.sourceFileNumber);
            Assert.Equal("bd 30 08", line.monitor);
            Assert.Equal("lda $0830,x", line.monitorCode);
            Assert.Equal("loop    lda table,x", line.source);
            Assert.Equal(0x1000, unnumbered.address);
            Assert.Equal("a9 01", unnumbered.monitor);
            Assert.Equal("lda #$01", unnumbered.monitorCode);
            Assert.Equal("start   lda #1", unnumbered.source);
        }

        [Fact]
        public void LabelOnlyCodeLine()
        {
            // All hex and disassembly fields are empty, so monitor stays null while the line still
            // counts as code at its address.
            var line = Parse("19\t.0829\t\t\t\t\tBREAK_done");

            Assert.Equal(Parser.kLineTypeCode, line.classificationFlags);
            Assert.Equal(0x0829, line.address);
            Assert.Null(line.monitor);
            Assert.Equal("BREAK_done", line.source);
        }

        [Fact]
        public void DataLineWithAndWithoutALineNumber()
        {
            var numbered = Parse("30\t>0830\t01 02 03\t\t\t\ttable   .byte 1, 2, 3");
            // An unnumbered data line leaves sourceLineNumber at 0.
            var unnumbered = Parse("\t>080b\t00 00\t\t\t\t+       .word 0");

            Assert.Equal(Parser.kLineTypeData, numbered.classificationFlags);
            Assert.Equal(0x0830, numbered.address);
            Assert.Equal("01 02 03", numbered.monitor);
            Assert.Equal("table   .byte 1, 2, 3", numbered.source);
            Assert.Equal(Parser.kLineTypeData, unnumbered.classificationFlags);
            Assert.Equal(0x080b, unnumbered.address);
            Assert.Equal(0, unnumbered.sourceLineNumber);
        }

        [Fact]
        public void AssignmentHasNoAddress()
        {
            // The '=' prefix gives an assignment: its value is not taken as an address, which
            // stays 0.
            var line = Parse("3\t=$ffd2\t\t\t\t\tCHROUT  = $ffd2 ;&&ForcedStop");

            Assert.Equal(Parser.kLineTypeAssign, line.classificationFlags);
            Assert.Equal(0, line.address);
            Assert.Equal("CHROUT  = $ffd2 ;&&ForcedStop", line.source);
        }

        [Fact]
        public void FileDeclarationHandsBackItsFileNumber()
        {
            // filenum starts at 0 and comes back as 1 through the ref argument after the
            // declaration line is parsed.
            int filenum = 0;
            var line = Parser.buildAndFilloutTassListLine(":1\t;******  Processing file: code.asm", 16, ref filenum);

            Assert.Equal(Parser.kLineTypeFileDeclare, line.classificationFlags);
            Assert.Equal(1, filenum);
            Assert.Equal("code.asm", Parser.getFilenameFromFileDeclare(line));
        }

        [Fact]
        public void CommentsAndEmptyLines()
        {
            // Both a line that begins with ';' and one where ';' follows only tabs are classed as
            // comments.
            Assert.Equal(Parser.kLineTypeComment, Parse("; 64tass Turbo Assembler Macro V1.58.2974? listing file").classificationFlags);
            Assert.Equal(Parser.kLineTypeComment, Parse("\t\t\t\t\t\t; Sample for VICEPDBMakeFunc").classificationFlags);
            Assert.Equal(Parser.kLineTypeEmpty, Parse("").classificationFlags);
        }
    }
}
