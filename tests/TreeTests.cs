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
        static ASMFunction[] Functions(byte[] code, params int[] forcedStops)
        {
            string prg = Path.GetTempFileName();
            File.WriteAllBytes(prg, new byte[] { 0x00, 0x10 }.Concat(code).ToArray());
            var tree = new Tree();
            tree.OpenPRG(prg);
            foreach (int stop in forcedStops)
                tree.AddForcedStop(stop);
            tree.BuildTreeStartingAt(0x1000);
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
            var function = Assert.Single(Functions(new byte[] { 0x20, 0xd2, 0xff, 0xa9, 0x00, 0xff }, 0xffd2, 0x1003));

            Assert.Equal((0x1000, 0x1005, ESubFunctionType.Unknown), Span(function));
            Assert.Empty(function.GetCalls());
        }
    }
}
