/*
 * Records how one memory address has been used. A new instance starts Unknown with Address -1.
 * SetRead, SetWrite and SetExecute add access flags and clear Unknown, while SetVector adds a
 * vector pairing and leaves Unknown as it is. GetDescription turns the collected flags into one
 * line of text.
 */
namespace Cpu6502
{
    public class MemoryState
    {
        public MemoryState()
        {
            Read = false;
            Write = false;
            Execute = false;
            Vector = false;
            VectorHi = false;
            // -1 means no address has been set yet. Formatted with X4 it prints as FFFFFFFF.
            Address = -1;
            VectorPair = -1;
            Unknown = true;
        }

        public bool Read { get; protected set; }
        public bool Write { get; protected set; }
        public bool Execute { get; protected set; }
        public bool Vector { get; protected set; }
        public bool VectorHi { get; protected set; }
        public int VectorPair { get; protected set; }
        public int Address { get; set; }
        public bool Unknown { get; set; }

        public void SetRead()
        {
            Read = true;
            Unknown = false;
        }

        public void SetWrite()
        {
            Write = true;
            Unknown = false;
        }

        public void SetExecute()
        {
            Execute = true;
            Unknown = false;
        }

        /// <summary>
        /// pairAddress is the other byte of the two-byte vector, and thisIsHighAddress marks this
        /// address as the high byte.
        /// </summary>
        public void SetVector(int pairAddress, bool thisIsHighAddress)
        {
            Vector = true;
            VectorHi = thisIsHighAddress;
            VectorPair = pairAddress;
        }

        public string GetDescription()
        {
            // Flags are added in R, W, E order. For example, a read and executed address at $1000
            // with no vector gives "Addr $1000 is RE ", with a trailing space.
            string sDescription = string.Format("Addr ${0:X4} is ", Address);

            if (Read)
                sDescription += "R";
            if (Write)
                sDescription += "W";
            if (Execute)
                sDescription += "E";

            sDescription += " ";

            if (Vector)
            {
                if (VectorHi)
                    sDescription += string.Format("Vector Hi of ${0:X4}", VectorPair);
                else
                    sDescription += string.Format("Vector Lo, Paired with ${0:X4}", VectorPair);
            }

            return sDescription;
        }
    }
}
