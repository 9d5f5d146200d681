/*
 * Checks TassLabels.Parser on label lines of the form file:line:column: label = value. The tests
 * cover how each field is split out, that colons in a drive letter or inside a quoted value don't
 * split the line, and how the value's type is told from its text.
 */
using TassLabels;
using Xunit;

namespace VICEPDBMakeFunctions.Tests
{
    public class TassLabelsParserTests
    {
        [Fact]
        public void ParseLineSplitsFileLineColumnLabelAndValue()
        {
            // Each part of the line goes to its own field. A named source file leaves
            // fileIsCommandLine false.
            var line = Parser.parseLine("code.asm:24:1: printit._next = $082c");

            Assert.Equal("code.asm", line.file);
            Assert.Equal(24, line.lineNum);
            Assert.Equal(1, line.charOffset);
            Assert.Equal("printit._next", line.label);
            Assert.Equal("$082c", line.value);
            Assert.False(line.fileIsCommandLine);
        }

        [Theory]
        [InlineData(@"c:\asm\code.asm:8:1: loop = $0815", @"c:\asm\code.asm", 8, "loop", "$0815")]
        [InlineData("code.asm:2:1: name = \"a:b=c\"", "code.asm", 2, "name", "\"a:b=c\"")]
        public void ParseLineKeepsTheColonOfADriveLetterAndColonsAndEqualsInTheValue(string text, string file, int lineNum, string label, string value)
        {
            var line = Parser.parseLine(text);

            Assert.Equal(file, line.file);
            Assert.Equal(lineNum, line.lineNum);
            Assert.Equal(label, line.label);
            Assert.Equal(value, line.value);
        }

        [Fact]
        public void ValueIsAStringOrAnArrayByItsFirstCharacter()
        {
            // A leading double quote marks a string value and a leading parenthesis an array. Each
            // check is false for the other kind.
            var text = Parser.parseLine("code.asm:2:1: name = \"demo\"");
            var list = Parser.parseLine("code.asm:3:1: list = (1, 2)");

            Assert.True(Parser.isValueAString(text));
            Assert.False(Parser.isValueAnArray(text));
            Assert.True(Parser.isValueAnArray(list));
            Assert.False(Parser.isValueAString(list));
        }
    }
}
