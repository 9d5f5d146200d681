/*
 * Answers fixed questions about single 6502 opcode bytes: whether an opcode branches, jumps, calls
 * or returns, which of A, X, Y or memory it changes or reads, whether it indexes on X or Y, how
 * many bytes it takes, and what its operand bytes address or where a branch lands. Most queries
 * are a binary search of a static table. The length query first checks those tables and then falls
 * back on the opcode's bit fields. No state changes after the tables are set up, so every method
 * can be called alone and in any order.
 */
using System;
namespace Cpu6502
{
    public class OpcodeInfo
    {
        /// <summary>
        /// Every table here is searched with Array.BinarySearch, so each must stay in ascending
        /// order, or a present opcode can be missed. This one also holds the two JMP opcodes and
        /// JSR, which IsOpcodeBranch removes again.
        /// </summary>
        private static int[] g_branchOpCodes = { 0x10, 0x20, 0x30, 0x4c, 0x50, 0x6c, 0x70, 0x90, 0xb0, 0xd0, 0xf0 };
        private static int[] g_modifyAOpCodes = { 0x01, 0x05, 0x09, 0x0a, 0x0d, 0x11, 0x15, 0x19, 0x1d, 0x21, 0x25, 0x29, 0x2a, 0x2d, 0x31, 0x35, 0x39, 0x3d, 0x41, 0x45, 0x49, 0x4a, 0x4d, 0x51, 0x55, 0x59, 0x5d, 0x61, 0x65, 0x68, 0x69, 0x6a, 0x6d, 0x71, 0x75, 0x79, 0x7d, 0x8a, 0x98, 0xa1, 0xa5, 0xa9, 0xad, 0xb1, 0xb5, 0xb9, 0xbd, 0xe1, 0xe5, 0xe9, 0xed, 0xf1, 0xf5, 0xf9, 0xfd };
        private static int[] g_modifyMemoryOpcodes = { 0x06, 0x0e, 0x16, 0x1e, 0x26, 0x2e, 0x36, 0x3e, 0x46, 0x4e, 0x56, 0x5e, 0x66, 0x6e, 0x76, 0x7e, 0x81, 0x84, 0x85, 0x86, 0x8c, 0x8d, 0x8e, 0x91, 0x94, 0x95, 0x96, 0x99, 0x9d, 0xc6, 0xce, 0xd6, 0xde, 0xe6, 0xee, 0xf6, 0xfe };
        /// <summary>
        /// Read-modify-write opcodes such as shifts, rotates, INC and DEC of memory appear both
        /// here and in the write table above.
        /// </summary>
        private static int[] g_readMemoryOpcodes = { 0x01, 0x05, 0x06, 0x0d, 0x0e, 0x11, 0x15, 0x16, 0x19, 0x1d, 0x1e, 0x21, 0x24, 0x25, 0x26, 0x2c, 0x2d, 0x2e, 0x31, 0x35, 0x36, 0x39, 0x3d, 0x3e, 0x41, 0x45, 0x46, 0x4d, 0x4e, 0x51, 0x55, 0x56, 0x59, 0x5d, 0x5e, 0x61, 0x65, 0x66, 0x6c, 0x6d, 0x6e, 0x71, 0x75, 0x76, 0x79, 0x7d, 0x7e, 0xa1, 0xa4, 0xa5, 0xa6, 0xac, 0xad, 0xae, 0xb1, 0xb4, 0xb5, 0xb6, 0xb9, 0xbc, 0xbd, 0xbe, 0xc1, 0xc4, 0xc5, 0xc6, 0xcc, 0xcd, 0xce, 0xd1, 0xd5, 0xd6, 0xd9, 0xdd, 0xde, 0xe1, 0xe4, 0xe5, 0xe6, 0xec, 0xed, 0xee, 0xf1, 0xf5, 0xf6, 0xf9, 0xfd, 0xfe };
        private static int[] g_modifyXOpCodes = { 0xa2, 0xa6, 0xaa, 0xae, 0xb6, 0xba, 0xbe, 0xca, 0xe8 };
        private static int[] g_modifyYOpCodes = { 0x88, 0xa0, 0xa4, 0xa8, 0xac, 0xb4, 0xbc, 0xc8 };
        /// <summary>
        /// Instruction lengths for one low-two-bit group, indexed by the addressing-mode bits 2 to
        /// 4 (0 to 7) that GetOpcodeLength extracts.
        /// </summary>
        private static int[] g_CC01Lengths = { 2, 2, 2, 3, 2, 2, 3, 3 };
        private static int[] g_CC10Lengths = { 2, 2, 1, 3, 1, 2, 1, 3 };
        private static int[] g_CC00Lenghts = { 2, 2, 1, 3, 1, 2, 1, 3 };
        /// <summary>
        /// Implied and accumulator-less opcodes whose group table entry would give the wrong
        /// length, e.g. RTS 0x60 has group 0 and mode 0, where the table gives 2.
        /// </summary>
        private static int[] g_singleByteOpcodes = { 0x00, 0x08, 0x18, 0x28, 0x38, 0x40, 0x48, 0x58, 0x60, 0x68, 0x78, 0x88, 0x8a, 0x98, 0x9a, 0xa8, 0xaa, 0xb8, 0xba, 0xc8, 0xca, 0xd8, 0xe8, 0xea, 0xf8 };
        private static int[] g_indexX = { 0x15, 0x16, 0x1d, 0x1e, 0x35, 0x36, 0x3d, 0x3e, 0x55, 0x56, 0x5d, 0x5e, 0x75, 0x76, 0x7d, 0x7e, 0x94, 0x95, 0x9d, 0xb4, 0xb5, 0xbc, 0xbd, 0xd5, 0xd6, 0xdd, 0xde, 0xf5, 0xf6, 0xfd, 0xfe };
        private static int[] g_indexY = { 0x19, 0x39, 0x59, 0x79, 0x96, 0x99, 0xb6, 0xb9, 0xbe, 0xd9, 0xf9 };

        public static bool IsOpcodeBranchOrJump(int opcode)
        {
            return 0 <= Array.BinarySearch(g_branchOpCodes, opcode);
        }

        public static bool IsOpcodeBranch(int opcode)
        {
            // The shared table holds JMP and JSR too, so they are filtered out before the lookup;
            // return opcodes are not in the table and come back false there.
            if (0x4c == opcode) { return false; }
            if (0x6c == opcode) { return false; }
            if (0x20 == opcode) { return false; }
            return IsOpcodeBranchOrJump(opcode);
        }

        public static bool IsOpcodeJump(int opcode)
        {
            if (0x4c == opcode || 0x6c == opcode)
            {
                return true;
            }
            return false;
        }

        public static bool IsOpcodeJSR(int opcode)
        {
            if (0x20 == opcode)
                return true;
            return false;
        }

        public static bool IsOpcodeReturn(int opcode)
        {
            if (0x60 == opcode || 0x40 == opcode)
            {
                return true;
            }
            return false;
        }

        public static bool DoesOpcodeModifyA(int opcode)
        {
            return 0 <= Array.BinarySearch(g_modifyAOpCodes, opcode);
        }

        public static bool DoesOpcodeModifyX(int opcode)
        {
            return 0 <= Array.BinarySearch(g_modifyXOpCodes, opcode);
        }

        public static bool DoesOpcodeModifyY(int opcode)
        {
            return 0 <= Array.BinarySearch(g_modifyYOpCodes, opcode);
        }

        public static bool DoesOpcodeTrashMemory(int opcode)
        {
            return 0 <= Array.BinarySearch(g_modifyMemoryOpcodes, opcode);
        }

        public static bool DoesOpcodeReadMemory(int opcode)
        {
            return 0 <= Array.BinarySearch(g_readMemoryOpcodes, opcode);
        }

        public static bool DoesOpcodeReadVector(int opcode)
        {
            // A low nibble of 1 puts the opcode in group 01 with addressing mode 0 or 4, the
            // (zp,x) and (zp),y forms that fetch a two-byte pointer from zero page.
            if ((opcode & 0xf) == 0x1)
                return true;

            // JMP (indirect) also reads its target from a pointer in memory.
            if (opcode == 0x6c)
                return true;

            return false;
        }

        public static bool DoesOpcodeIndexOnX(int opcode)
        {
            return 0 <= Array.BinarySearch(g_indexX, opcode);
        }

        public static bool DoesOpcodeIndexOnY(int opcode)
        {
            return 0 <= Array.BinarySearch(g_indexY, opcode);
        }

        /// <summary>
        /// Order matters: JMP and JSR come first because they are also in the branch table, which
        /// would give 2. Then branches, then the single-byte list, and only then the bit-field
        /// tables. Example: 0xbd gives CC 1 and mode (0xbd &amp; 0x1c) &gt;&gt; 2 = 7, so
        /// g_CC01Lengths[7] = 3. An opcode with CC 3 that is in no list, such as 0xff, falls
        /// through the switch and throws.
        /// </summary>
        public static int GetOpcodeLength(int opcode)
        {
            int CC = (opcode & 3);
            int addressingMode = (opcode & 0x1c) >> 2;

            if ((0x4c == opcode) || (0x6c == opcode) || (0x20 == opcode))
                return 3;

            if (0 <= Array.BinarySearch(g_branchOpCodes, opcode))
                return 2;

            if (0 <= Array.BinarySearch(g_singleByteOpcodes, opcode))
                return 1;

            switch (CC)
            {
                case 0:
                    return g_CC00Lenghts[addressingMode];
                case 1:
                    return g_CC01Lengths[addressingMode];
                case 2:
                    return g_CC10Lengths[addressingMode];
            }

            throw new Exception("invalid opcode " + opcode.ToString());
        }

        /// <summary>
        /// Two-byte opcodes give their single operand byte; three-byte opcodes give the
        /// little-endian word, e.g. 0x30, 0x08 gives 0x0830. One-byte opcodes give -1. An invalid
        /// opcode throws from GetOpcodeLength.
        /// </summary>
        public static int GetAddressUsedByOpcode(int opcode, int param1, int param2)
        {
            switch (GetOpcodeLength(opcode))
            {
                case (2):
                    return param1;
                case (3):
                    return Calculate16BitAddress(param1, param2);

            }
            return -1;
        }

        /// <summary>
        /// The operand is an unsigned byte read as a signed offset from the address after the
        /// two-byte branch. Example: PC 0x081e with 0xf5 gives 245 - 256 = -11, and 0x081e + 2 - 11
        /// = 0x0815.
        /// </summary>
        public static int CalculateNewPCFromBranch(int PC, int param)
        {
            if (param > 127)
            {
                param -= 256;
            }
            return PC + 2 + param;
        }

        /// <summary>
        /// No masking is done, so both arguments must already be in 0 to 255 for the result to stay
        /// within 16 bits.
        /// </summary>
        public static int Calculate16BitAddress(int paramLo, int paramHi)
        {
            return paramLo + paramHi * 256;
        }
    }
}
