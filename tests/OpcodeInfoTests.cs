/*
 * Checks OpcodeInfo with xUnit: the length of each kind of opcode, the throw for a group that has
 * no table, branch target arithmetic, operand address decoding and how the opcode flags separate
 * from each other.
 */
using System;
using Cpu6502;
using Xunit;

namespace VICEPDBMakeFunctions.Tests
{
    public class OpcodeInfoTests
    {
        /// <summary>
        /// One case for each return path of GetOpcodeLength: the JSR/JMP check, the branch table,
        /// the single-byte list and each of the three group tables.
        /// </summary>
        [Theory]
        [InlineData(0x20, 3)]   // jsr
        [InlineData(0x6c, 3)]   // jmp (indirect)
        [InlineData(0xd0, 2)]   // bne
        [InlineData(0xea, 1)]   // nop
        [InlineData(0xbd, 3)]   // lda abs,x: group 01
        [InlineData(0x0a, 1)]   // asl a: group 10
        [InlineData(0xa2, 2)]   // ldx #: group 10
        [InlineData(0xac, 3)]   // ldy abs: group 00
        public void GetOpcodeLengthCoversEachKind(int opcode, int length)
        {
            Assert.Equal(length, OpcodeInfo.GetOpcodeLength(opcode));
        }

        [Fact]
        public void GetOpcodeLengthThrowsForTheFourthGroup()
        {
            // 0xff has low bits 11 and is in no list, so the switch finds no case and the method
            // throws.
            Assert.Throws<Exception>(() => OpcodeInfo.GetOpcodeLength(0xff));
        }

        [Fact]
        public void BranchTargetIsRelativeToTheNextOpcode()
        {
            // A forward offset of 2 and a backward one: 0xf5 is -11, and 0x081e + 2 - 11 = 0x0815.
            Assert.Equal(0x0826, OpcodeInfo.CalculateNewPCFromBranch(0x0822, 0x02));
            Assert.Equal(0x0815, OpcodeInfo.CalculateNewPCFromBranch(0x081e, 0xf5));
        }

        [Fact]
        public void AddressUsedByOpcodeIsItsZeroPageOrAbsoluteOperand()
        {
            Assert.Equal(0xfb, OpcodeInfo.GetAddressUsedByOpcode(0xa5, 0xfb, 0));
            // 0xa5 is a two-byte opcode, so only its first operand counts. 0xbd is three bytes, so
            // 0x30 + 0x08 * 256 = 0x0830.
            Assert.Equal(0x0830, OpcodeInfo.GetAddressUsedByOpcode(0xbd, 0x30, 0x08));
        }

        [Fact]
        public void BranchesAreNotJumpsCallsOrReturns()
        {
            Assert.True(OpcodeInfo.IsOpcodeBranch(0xd0));
            Assert.False(OpcodeInfo.IsOpcodeJump(0xd0));
            Assert.False(OpcodeInfo.IsOpcodeBranch(0x4c));
            Assert.True(OpcodeInfo.IsOpcodeJump(0x4c));
            Assert.False(OpcodeInfo.IsOpcodeBranch(0x20));
            Assert.True(OpcodeInfo.IsOpcodeJSR(0x20));
            Assert.False(OpcodeInfo.IsOpcodeBranch(0x60));
            Assert.True(OpcodeInfo.IsOpcodeReturn(0x60));
        }

        [Fact]
        public void ShiftsOfMemoryReadAndWriteMemoryNotA()
        {
            Assert.False(OpcodeInfo.DoesOpcodeModifyA(0x06));   // asl zp
            Assert.True(OpcodeInfo.DoesOpcodeTrashMemory(0x06));
            Assert.True(OpcodeInfo.DoesOpcodeModifyA(0x0a));    // asl a
            Assert.True(OpcodeInfo.DoesOpcodeReadMemory(0x46)); // lsr zp reads what it shifts, as asl zp does
        }
    }
}
