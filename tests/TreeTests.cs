using System.IO;
using System.Linq;
using CodeTree6502;
using Xunit;

namespace VICEPDBMakeFunctions.Tests
{
    /// <summary>
    /// Builds the tree of a small .prg loaded at $1000, as the program does
    /// </summary>
    public class TreeTests
    {
        static ASMFunction[] Functions(byte[] code, int[] forcedStops = null, params int[] starts)
        {
            string prg = Path.GetTempFileName();
            File.WriteAllBytes(prg, new byte[] { 0x00, 0x10 }.Concat(code).ToArray());
            var tree = new Tree();
            tree.OpenPRG(prg);
            foreach (int stop in forcedStops ?? new int[0])
                tree.AddForcedStop(stop);
            foreach (int start in starts.Length > 0 ? starts : new[] { 0x1000 })
                if (!tree.IsAddrAlreadyKnown(start))
                    tree.BuildTreeStartingAt(start);
            tree.DoubleLinkFuncs();
            tree.AnaylseAndCompactTree();
            return tree.GetAsmFunctions().Values.ToArray();
        }

        static (int, int, ESubFunctionType) Span(ASMFunction function)
        {
            return (function.StartAddress, function.EndAddress, function.FuncType);
        }

        static (int, int, ESubFunctionType)[] Spans(ASMFunction[] functions)
        {
            return functions.Select(Span).ToArray();
        }

        static ASMFunction[] WithAllSubFunctions(ASMFunction[] functions)
        {
            return functions.SelectMany(f => WithAllSubFunctions(f.GetSubFunctions()).Prepend(f)).ToArray();
        }

        [Fact]
        public void LoopJumpingToItsTestIsMergedIntoALoop()
        {
            // ldx #3 / body: dex / jmp test / test: bne body / rts
            var function = Assert.Single(Functions(new byte[] { 0xa2, 0x03, 0xca, 0x4c, 0x06, 0x10, 0xd0, 0xfa, 0x60 }));

            Assert.Equal((0x1000, 0x1009, ESubFunctionType.Run), Span(function));
            var loop = function.GetSubFunctions()[1];
            Assert.Equal((0x1002, 0x1008, ESubFunctionType.Loop), Span(loop));
            Assert.Equal(new[] { (0x1002, 0x1006, ESubFunctionType.Unknown), (0x1006, 0x1008, ESubFunctionType.Unknown) }, Spans(loop.GetSubFunctions()));
        }

        [Fact]
        public void ForwardBranchOverOneBlockIsMergedIntoAnIfBlock()
        {
            // lda $fb / beq skip / inc $fb / skip: rts
            var function = Assert.Single(Functions(new byte[] { 0xa5, 0xfb, 0xf0, 0x02, 0xe6, 0xfb, 0x60 }));

            Assert.Equal(new[] { (0x1000, 0x1006, ESubFunctionType.IfBlock), (0x1006, 0x1007, ESubFunctionType.Unknown) }, Spans(function.GetSubFunctions()));
            Assert.Equal(new[] { (0x1000, 0x1004, ESubFunctionType.Unknown), (0x1004, 0x1006, ESubFunctionType.Unknown) }, Spans(function.GetSubFunctions()[0].GetSubFunctions()));
        }

        [Fact]
        public void ForcedStopsAreNotFollowed()
        {
            // jsr $ffd2 (forced stop, outside the .prg) / lda #0 (forced stop) / a byte that is no opcode
            var function = Assert.Single(Functions(new byte[] { 0x20, 0xd2, 0xff, 0xa9, 0x00, 0xff }, new[] { 0xffd2, 0x1003 }));

            Assert.Equal((0x1000, 0x1005, ESubFunctionType.Unknown), Span(function));
            Assert.Empty(function.GetCalls());
        }

        [Fact]
        public void JumpsCallsAndBranchesIntoMemoryThatWasNotLoadedAreLeftOut()
        {
            // lda $fb / beq +3 / jsr $c000 / jmp $c000, both outside the .prg
            var run = Assert.Single(Functions(new byte[] { 0xa5, 0xfb, 0xf0, 0x03, 0x20, 0x00, 0xc0, 0x4c, 0x00, 0xc0 }));
            Assert.Equal((0x1000, 0x100a, ESubFunctionType.Run), Span(run));

            // bne $0ffa, below the .prg / rts
            var group = Assert.Single(Functions(new byte[] { 0xd0, 0xf8, 0x60 }));
            Assert.Equal((0x1000, 0x1003, ESubFunctionType.FuncGroup), Span(group));
        }

        [Fact]
        public void BranchIntoMemoryThatWasNotLoadedLeavesTheNextIfBlockAlone()
        {
            // bne $0ffa / lda $fb / beq skip / inc $fb / skip: rts
            var function = Assert.Single(Functions(new byte[] { 0xd0, 0xf8, 0xa5, 0xfb, 0xf0, 0x02, 0xe6, 0xfb, 0x60 }));

            Assert.Contains((0x1002, 0x1008, ESubFunctionType.IfBlock), Spans(WithAllSubFunctions(function.GetSubFunctions())));
        }

        [Fact]
        public void IfElseAfterOneWithItsBlocksApartIsMerged()
        {
            // lda $fb / beq else1 / inc $fb / jmp join / nop / else1: dec $fb /
            // join: lda $fc / beq else2 / inc $fc / jmp end / else2: dec $fc / end: rts
            var functions = Functions(new byte[] { 0xa5, 0xfb, 0xf0, 0x06, 0xe6, 0xfb, 0x4c, 0x0c, 0x10, 0xea, 0xc6, 0xfb,
                0xa5, 0xfc, 0xf0, 0x05, 0xe6, 0xfc, 0x4c, 0x17, 0x10, 0xc6, 0xfc, 0x60 });

            Assert.Contains((0x100c, 0x1017, ESubFunctionType.IfElseBlock), Spans(WithAllSubFunctions(functions)));
        }

        [Fact]
        public void IfElseStartsAtItsLowestBlock()
        {
            // body: inx / start: cpx #5 / bcc body / dex / jmp start
            var function = Assert.Single(Functions(new byte[] { 0xe8, 0xe0, 0x05, 0x90, 0xfb, 0xca, 0x4c, 0x01, 0x10 }, null, 0x1001));

            Assert.Equal((0x1000, 0x1009, ESubFunctionType.IfElseBlock), Span(function));
        }

        [Fact]
        public void EntriesThatJumpToTheSameBlockStayApart()
        {
            // first: lda #1 / jmp shared / second: jmp shared / shared: rts
            var functions = Functions(new byte[] { 0xa9, 0x01, 0x4c, 0x08, 0x10, 0x4c, 0x08, 0x10, 0x60 }, null, 0x1000, 0x1005);

            Assert.Equal(new[] { 0x1000, 0x1005, 0x1008 }, functions.Select(f => f.StartAddress).OrderBy(a => a));
        }
    }
}
