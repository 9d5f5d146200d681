/*
 * Starts the built VICEPDBMakeFunc.dll through the dotnet host in the folder of the assembled
 * samples, as a user would. Each run writes its JSON, and with a fifth argument its VICE command
 * file, into a fresh temp directory. The tests then read that JSON with Newtonsoft and check the
 * found functions and their address ranges, the listing lines kept per address, and the memory
 * each function reads and writes. They also check the code and variable labels, and the break
 * commands and assert records built from the sample's labels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VICEPDBMakeFunctions.Tests
{
    /// <summary>
    /// Runs the built program as a user does, in the folder of the sample in data/ (made by 64tass from main.asm)
    /// </summary>
    public class ProgramTests
    {
        static readonly string SampleFolder = Path.Combine(AppContext.BaseDirectory, "data");

        /// <summary>
        /// The working directory is the sample folder, so the relative .prg, .lst and .lbl names in
        /// args resolve there. Standard output is read to the end before WaitForExit, so a full
        /// pipe cannot stall the child while the test waits for it.
        /// </summary>
        static (int exitCode, string output) Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = SampleFolder, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "VICEPDBMakeFunc.dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        /// <summary>
        /// Only the JSON and VICE output go to a new temp directory, and the inputs are named
        /// sample + extension. Passing four arguments leaves the VICE file out. Any nonzero exit
        /// fails the test before the JSON is read.
        /// </summary>
        static (JObject json, string[] viceLines) RunOnSample(bool withViceFile, string sample = "demo")
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string jsonFile = Path.Combine(folder, sample + ".json");
            string viceFile = Path.Combine(folder, sample + ".vice");
            var args = new[] { sample + ".prg", sample + ".lst", sample + ".lbl", jsonFile, viceFile };
            var (exitCode, _) = Run(withViceFile ? args : args.Take(4).ToArray());
            Assert.Equal(0, exitCode);
            return (JObject.Parse(File.ReadAllText(jsonFile)), withViceFile ? File.ReadAllLines(viceFile) : null);
        }

        /// <summary>
        /// Single throws unless exactly one function in funcData starts at startAddr.
        /// </summary>
        static JObject Function(JObject json, int startAddr)
        {
            return json["funcData"].Cast<JObject>().Single(f => (int)f["StartAddr"] == startAddr);
        }

        /// <summary>
        /// AddrsToCodeList comes through as an array of Key/Value objects rather than a JSON
        /// object, so it is searched by Key.
        /// </summary>
        static string[] LinesAt(JObject function, int addr)
        {
            return function["AddrsToCodeList"].Single(kvp => (int)kvp["Key"] == addr)["Value"].ToObject<string[]>();
        }

        [Fact]
        public void FewerThanFourArgumentsPrintsUsageAndExitsWithOne()
        {
            // Three arguments are one short of the four required ones.
            var (exitCode, output) = Run("demo.prg", "demo.lst", "demo.lbl");

            Assert.Equal(1, exitCode);
            Assert.Contains("VICEPDBMakeFunc [prg file] [list file] [labels file] [output file]", output);
        }

        [Fact]
        public void SampleGivesItsFunctionsAndLabels()
        {
            var (json, _) = RunOnSample(false);

            // Order is imposed here, so the test does not depend on the order in which the program
            // writes funcData.
            Assert.Equal(new[] { 0x080d, 0x0810, 0x082a }, json["funcData"].Select(f => (int)f["StartAddr"]).OrderBy(a => a));
            var start = Function(json, 0x0810);
            Assert.Equal(0x082a, (int)start["EndAddr"]);
            Assert.Equal(0x0830, (int)Function(json, 0x082a)["EndAddr"]);
            Assert.Equal(0x0810, (int)Function(json, 0x080d)["EndAddr"]);

            // the loop gets an arrow from its branch back to its label, lines without a branch a blank
            Assert.Equal(new[] { "╔0815 loop    lda table,x" }, LinesAt(start, 0x0815));
            Assert.Equal(new[] { "╚081E                 bne loop" }, LinesAt(start, 0x081e));
            Assert.Equal(new[] { " 0829 BREAK_done", " 0829                 rts" }, LinesAt(start, 0x0829));

            // the table is read, the zero page counter read and written
            Assert.Equal(new[] { 0x0830 }, start["ReadFrom"].ToObject<int[]>());
            Assert.Empty(start["WriteTo"]);
            Assert.Equal(new[] { 0xfb }, start["ReadWrite"].ToObject<int[]>());
            Assert.Equal("printit._next", (string)Function(json, 0x082a)["LocalToFullCodeLabels"]["_next"]);

            var codeLabels = json["CodeLabels"].ToObject<Dictionary<int, string>>();
            Assert.Equal("start", codeLabels[0x0810]);
            Assert.Equal("loop", codeLabels[0x0815]);
            Assert.DoesNotContain("bump", codeLabels.Values);      // ;&&NotCodeEntry
            Assert.DoesNotContain(0xffd2, codeLabels.Keys);        // CHROUT ;&&ForcedStop is not followed
            // JSON object keys are strings, and int.ToString gives the decimal form of the
            // address, not hex.
            Assert.Equal("table", (string)json["VariableLabels"][0x0830.ToString()]);
        }

        [Fact]
        public void FifthArgumentGivesBreaksAndAsserts()
        {
            var (json, lines) = RunOnSample(true);

            Assert.Contains("break $0829", lines);
            // The condition of an assert is written after "if" on the break line at the assert's
            // address.
            Assert.Contains("break $0820 if x != $03", lines);
            var assert = json["AssertInfo"].Single(a => (string)a["Label"] == "ASSERT_x");
            // Num, Address, Condition and Msg are all checked on the one record found by its
            // Label.
            Assert.Equal(1, (int)assert["Num"]);
            Assert.Equal(0x0820, (int)assert["Address"]);
            Assert.Equal("x != $03", (string)assert["Condition"]);
            Assert.Equal("X must be 3", (string)assert["Msg"]);
        }

        [Fact]
        public void CodeLabelsOfTheMainFileWithoutLineNumbersAreFollowed()
        {
            var (json, _) = RunOnSample(false, "single");

            // The key is again the decimal string of the address.
            Assert.Equal("loop", (string)json["CodeLabels"][0x1004.ToString()]);
            Assert.Equal(0x1008, (int)Function(json, 0x1001)["EndAddr"]);
        }

        [Fact]
        public void AssertWithNoCodeLabelAtOrBelowItHasAnUnknownLabel()
        {
            var (json, lines) = RunOnSample(true, "single");

            Assert.Contains("break $1000 if x != $00", lines);
            // Assert.Single both checks that there is exactly one assert and hands back that
            // record for the label check.
            Assert.Equal("Unknown", (string)Assert.Single(json["AssertInfo"])["Label"]);
        }

        [Fact]
        public void FirstLineOfASourceFileIsListed()
        {
            var (json, _) = RunOnSample(false);

            Assert.Equal(new[] { "080D other   lda #1" }, LinesAt(Function(json, 0x080d), 0x080d));
        }

        [Fact]
        public void AssertsLessOrEqualAndGreaterOrEqualAreInverted()
        {
            var (json, lines) = RunOnSample(true);

            Assert.Contains("break $082f if y >= $00", lines);
            Assert.Contains("break $081c if x <= $01", lines);
            // The AssertInfo condition is the same text as the one on the break line above.
            Assert.Equal("y >= $00", (string)json["AssertInfo"].Single(a => (string)a["Label"] == "printit.ASSERT_le")["Condition"]);
        }
    }
}
