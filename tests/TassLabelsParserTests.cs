using TassLabels;
using Xunit;

namespace VICEPDBMakeFunctions.Tests
{
    public class TassLabelsParserTests
    {
        [Fact]
        public void ParseLineSplitsFileLineColumnLabelAndValue()
        {
            var line = Parser.parseLine("code.asm:24:1: printit._next = $082c");

            Assert.Equal("code.asm", line.file);
            Assert.Equal(24, line.lineNum);
            Assert.Equal(1, line.charOffset);
            Assert.Equal("printit._next", line.label);
            Assert.Equal("$082c", line.value);
            Assert.False(line.fileIsCommandLine);
        }

        [Fact]
        public void ParseLineKeepsTheDriveLetterOfAWindowsPath()
        {
            var line = Parser.parseLine(@"c:\asm\code.asm:8:1: loop = $0815");

            Assert.Equal(@"c:\asm\code.asm", line.file);
            Assert.Equal(8, line.lineNum);
            Assert.Equal("loop", line.label);
            Assert.Equal("$0815", line.value);
        }

        [Fact]
        public void ParseLineKeepsColonsAndEqualsInTheValue()
        {
            var line = Parser.parseLine("code.asm:2:1: name = \"a:b=c\"");

            Assert.Equal("code.asm", line.file);
            Assert.Equal(2, line.lineNum);
            Assert.Equal("name", line.label);
            Assert.Equal("\"a:b=c\"", line.value);
        }

        [Fact]
        public void ValueIsAStringOrAnArrayByItsFirstCharacter()
        {
            var text = Parser.parseLine("code.asm:2:1: name = \"demo\"");
            var list = Parser.parseLine("code.asm:3:1: list = (1, 2)");

            Assert.True(Parser.isValueAString(text));
            Assert.False(Parser.isValueAnArray(text));
            Assert.True(Parser.isValueAnArray(list));
            Assert.False(Parser.isValueAString(list));
        }
    }
}
