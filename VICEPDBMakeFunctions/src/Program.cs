/*
 * Turns an assembled program, its verbose line-numbered listing and its label file into a JSON
 * debug database, and optionally into a monitor breakpoint script. Main parses the listing into
 * shared static tables: address to listing lines, and file number to file name and source text. It
 * then sorts labels into variables and code entries, and uses the code labels as start points for
 * the code tree. Functions reported by the tree are walked through the listing to collect display
 * lines with branch arrows, memory reads and writes, and local labels. All state lives in static
 * fields filled in a fixed order, so each step relies on the ones before it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace VICEPDBMakeFunctions
{
    class VICEPDBMakeFunc
    {
        /// <summary>
        /// One branch to draw. Addresses are normalized so start is the lower one, and the line
        /// fields index the function's AddrsToCodeList. arrowAtStart marks branches whose target is
        /// the lower address.
        /// </summary>
        private class BranchItem
        {
            public int startAddress;
            public int endAddress;
            public bool arrowAtStart;
            public int startLine;
            public int EndLine;
        }
        /// <summary>
        /// Raw branch source (start), target (end) and their absolute distance, used to sort short
        /// branches first.
        /// </summary>
        private class DeltaInfo
        {
            public int delta;
            public int start;
            public int end;
        }

        static string[] m_tassListFileLines;
        static string[] m_tassLabelsLines;

        /// <summary>
        /// Parallel to m_tassListFileLines: entry i is the parsed form of listing line i.
        /// </summary>
        static TassList.Line[] m_classifiedTassLines;
        static TassLabels.Line[] m_classifiedTassLabels;

        /// <summary>
        /// Addresses from which the code tree is built; Main fills it from the code labels.
        /// </summary>
        static List<int> m_startPointsForTree;

        static CodeTree6502.Tree m_CodeTree;

        /// <summary>
        /// Every listing line with a positive address, grouped by that address in listing order.
        /// </summary>
        static Dictionary<int, List<TassList.Line>> m_addressToLines;
        /// <summary>
        /// Filled by ClassifyTassList from the listing's file declarations; Main then loads each
        /// file's text into m_fileNumToFileData, indexed by zero-based line.
        /// </summary>
        static Dictionary<int, string> m_fileNumToFilename;
        static Dictionary<string, int> m_FilenameToFileNum;
        static Dictionary<int, string[]> m_fileNumToFileData;

        static JsonPDB m_jsonPDB;
        /// <summary>
        /// Console echo of the generated listing; it is set false in Main and not changed elsewhere
        /// in this class.
        /// </summary>
        static bool m_echo;
        static void Main(string[] args)
        {
            // Argument order: 0 program binary, 1 listing, 2 labels, 3 JSON output, optional 4
            // breakpoint script output.
            if (args.Length < 4)
            {
                Console.WriteLine("VICE PDB Make Functions");
                Console.WriteLine("-----------------------");
                Console.WriteLine("VICEPDBMakeFunc [prg file] [list file] [labels file] [output file] <vice break/assert file>");
                Console.WriteLine("Listing needs to have linenumbers, and be verbose");
                Console.WriteLine("--verbose-list --line-numbers");
                Environment.Exit(1);

            }

            m_echo = false;
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            m_jsonPDB = new JsonPDB();

            m_tassListFileLines = File.ReadAllLines(args[1]);
            m_tassLabelsLines = File.ReadAllLines(args[2]);

            m_classifiedTassLines = new TassList.Line[m_tassListFileLines.Length];
            m_classifiedTassLabels = new TassLabels.Line[m_tassLabelsLines.Length];

            m_fileNumToFilename = new Dictionary<int, string>(4);
            m_fileNumToFileData = new Dictionary<int, string[]>(4);
            m_FilenameToFileNum = new Dictionary<string, int>(4);

            m_startPointsForTree = new List<int>(32);
            m_addressToLines = new Dictionary<int, List<TassList.Line>>(32768);

            m_jsonPDB.funcData = new List<FunctionData>(128);
            m_jsonPDB.VariableLabels = new Dictionary<int, string>(512);
            m_jsonPDB.CodeLabels = new Dictionary<int, string>(512);
            m_jsonPDB.AssertInfo = new List<AssertData>(128);

            m_CodeTree = new CodeTree6502.Tree();
            m_CodeTree.OpenPRG(args[0]);

            // Must run before the source files are read, since it fills m_fileNumToFilename, and
            // before label classification, which needs m_addressToLines.
            ClassifyTassList();

            foreach (var key in m_fileNumToFilename.Keys)
            {
                string[] fileData = System.IO.File.ReadAllLines(m_fileNumToFilename[key]);
                m_fileNumToFileData[key] = fileData;
            }

            for (int i = 0; i < m_tassLabelsLines.Length; i++)
            {
                m_classifiedTassLabels[i] = TassLabels.Parser.parseLine(m_tassLabelsLines[i]);
            }

            // Needs both the parsed labels and the loaded source text. It fills CodeLabels and
            // VariableLabels and registers forced stops on the tree before any tree is built.
            BuildCodeDataVariables();

            foreach (var codeLabel in m_jsonPDB.CodeLabels.Keys)
            {
                m_startPointsForTree.Add(codeLabel);
            }

            // A start point the tree already knows is not built again.
            foreach (var startPoint in m_startPointsForTree)
            {
                if(!m_CodeTree.IsAddrAlreadyKnown(startPoint))
                    m_CodeTree.BuildTreeStartingAt(startPoint);
            }


            // Linking and compaction run once, after all start points are added and before
            // functions are read back.
            m_CodeTree.DoubleLinkFuncs();
            m_CodeTree.AnaylseAndCompactTree();

            EvaluateAndExtractFunctions();

            if (m_echo)
            {
                foreach (var fd in m_jsonPDB.funcData)
                {
                    foreach (var kvp in fd.AddrsToCodeList)
                    {
                        foreach (var lineText in kvp.Value)
                        {
                            Console.WriteLine(lineText);
                        }
                    }
                }
            }

            // Runs before serialization so the AssertInfo it fills is included in the JSON.
            if (args.Length == 5)
            {
                // No point using memorymap for this
                // PDBViceUI can do that
                BuildViceFile(args[4]);
            }
            var output = Newtonsoft.Json.JsonConvert.SerializeObject(m_jsonPDB);

            System.IO.File.WriteAllText(args[3], output);

            stopwatch.Stop();

            TimeSpan ts = stopwatch.Elapsed;

            // Elapsed time as hours:minutes:seconds.hundredths.
            string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds,
                ts.Milliseconds / 10);
            Console.WriteLine("RunTime " + elapsedTime);
        }

        /// <summary>
        /// For each function the code tree reports, finds its first listing line and walks forward.
        /// It collects display text grouped by address and the memory the function reads and
        /// writes. It then splits shared addresses into ReadWrite, adds branch arrows and maps
        /// local labels before storing the result in m_jsonPDB.funcData.
        /// </summary>
        private static void EvaluateAndExtractFunctions()
        {
            var functions = m_CodeTree.GetAsmFunctions();

            foreach (var set in functions)
            {
                var key = set.Key;

                FunctionData data = new FunctionData();
                data.StartAddr = key;
                var func = set.Value;
                var endAddr = func.EndAddress;
                data.EndAddr = endAddr;
                data.WriteTo = new List<int>(16);
                data.ReadFrom = new List<int>(16);
                data.ReadWrite = new List<int>(8);
                data.LocalToFullCodeLabels = new Dictionary<string, string>(8);

                data.AddrsToCodeList = new List<KeyValuePair<int,List<string>>>();

                int i = 0;
                // Linear search for the first listing line whose address is the function start;
                // functions with no such line are reported and skipped.
                for (i = 0; i < m_classifiedTassLines.Length; i++)
                {
                    if (m_classifiedTassLines[i].address == key)
                    {
                        break;
                    }
                }

                if (i == m_classifiedTassLines.Length)
                {
                    Console.WriteLine("unable to find start address " + key.ToString("X4"));
                    continue;
                }

                // Starting one below key makes the first processed line open a new section. The
                // (0, null) placeholder is not stored when that line's address equals key.
                int lastAddrFound = key - 1;
                var kvpCodeSection = new KeyValuePair<int, List<string>>(0, null);

                List<string> linesToDisplay = null;

                while (true)
                {
                    // Lines without source text are skipped without updating lastAddrFound, so
                    // they neither open sections nor take part in the end check.
                    if (m_classifiedTassLines[i].source == null)
                    {
                        i++;
                        continue;
                    }

                    int addr = m_classifiedTassLines[i].address;
                    // A change of address closes the previous section and opens a new one, so
                    // consecutive lines sharing an address end up in one AddrsToCodeList entry.
                    if (lastAddrFound != addr)
                    {
                        if(addr != key)
                            data.AddrsToCodeList.Add(kvpCodeSection);

                        linesToDisplay = new List<string>();
                        kvpCodeSection = new KeyValuePair<int, List<string>>(addr, linesToDisplay);
                        if(m_echo)
                            Console.Write(String.Format("${0:X4} :\t", addr));
                    }
                    else
                    {
                        if (m_echo)
                            Console.Write("\t");
                    }

                    int sfn = m_classifiedTassLines[i].sourceFileNumber;
                    int sln = m_classifiedTassLines[i].sourceLineNumber - 1;// SOF is hence 0, not 1
                    // Lines with no source line number add no display text but still count for
                    // memory use and the end check.
                    if (sln >= 0)
                    {
                        string sourceFound = m_fileNumToFileData[sfn][sln];
                        sourceFound = sourceFound.Replace("\t", "    ");
                        // ctr2 ends one past the first non-blank character, so the Substring keeps
                        // the leading indentation. For example, "    lda #0" gives ctr2 = 5 and a
                        // 4-space prefix before the listing's source text.
                        int ctr2 = 0;
                        while(ctr2 < sourceFound.Length)
                        {
                            if (!char.IsWhiteSpace(sourceFound[ctr2]))
                            {
                                ctr2++;
                                break;
                            }
                            ctr2++;
                        }

                        string opText = String.Format("{0:X4} {1}{2}", addr, sourceFound.Substring(0, ctr2-1), m_classifiedTassLines[i].source);



                        if(m_echo)
                            Console.WriteLine(opText);
                        linesToDisplay.Add(opText);

                    }

                    // build the list of what this function uses/touches
                    string monitorData = m_classifiedTassLines[i].monitor;
                    if ((m_classifiedTassLines[i].classificationFlags & (int)TassList.ClassificationFlags.HasMonitor) == (int)TassList.ClassificationFlags.HasMonitor)
                    {
                        // has monitor data
                        if (monitorData != null && monitorData.Length >= 5)
                        {
                            // Monitor text holds space-separated hex bytes at offsets 0, 3 and 6:
                            // the opcode, then up to two operand bytes. A missing third byte is
                            // treated as 0.
                            int[] monData = new int[3] { 0, 0, 0 };
                            // "EE AA"
                            monData[0] = Int32.Parse(monitorData.Substring(0, 2), NumberStyles.HexNumber);
                            monData[1] = Int32.Parse(monitorData.Substring(3, 2), NumberStyles.HexNumber);
                            if (monitorData.Length >= 7)
                                monData[2] = Int32.Parse(monitorData.Substring(6, 2), NumberStyles.HexNumber);
                            else
                                monData[2] = 0;


                            if (Cpu6502.OpcodeInfo.DoesOpcodeReadMemory(monData[0]))
                            {
                                // opcode reads memory location
                                int usedAddress = Cpu6502.OpcodeInfo.GetAddressUsedByOpcode(monData[0], monData[1], monData[2]);
                                // Each address is recorded once per list, in first-seen order.
                                if(data.ReadFrom.IndexOf(usedAddress) < 0)
                                {
                                    data.ReadFrom.Add(usedAddress);
                                }
                            }

                            if(Cpu6502.OpcodeInfo.DoesOpcodeTrashMemory(monData[0]))
                            {
                                int usedAddress = Cpu6502.OpcodeInfo.GetAddressUsedByOpcode(monData[0], monData[1], monData[2]);
                                if (data.WriteTo.IndexOf(usedAddress) < 0)
                                {
                                    data.WriteTo.Add(usedAddress);
                                }
                            }
                        }
                    }

                    var monText = m_classifiedTassLines[i].monitor;

                    if (monText != null)
                    {
                        // Byte count from the monitor text length: "ea" (2) gives 1, "a9 00" (5)
                        // gives 2, and "20 00 10" (8) gives 4, which is corrected to 3. The walk
                        // stops at the line whose bytes end exactly at endAddr.
                        int index = monText.Length / 2;
                        if (index == 4)
                            index = 3;
                        if(m_classifiedTassLines[i].address + index == endAddr)
                        {
                            // done
                            break;
                        }
                    }

                    i++;
                    lastAddrFound = addr;
                }

                // The section still open when the loop ends is added here, since sections are
                // otherwise only added when the next address starts.
                data.AddrsToCodeList.Add(kvpCodeSection);

                // Addresses present in both lists move to ReadWrite. Removal happens in a second
                // loop because ReadFrom cannot be modified while it is being enumerated.
                foreach (var readFrom in data.ReadFrom)
                {
                    if(data.WriteTo.IndexOf(readFrom) >= 0)
                    {
                        data.ReadWrite.Add(readFrom);
                    }
                }
                foreach (var readWrite in data.ReadWrite)
                {
                    data.ReadFrom.Remove(readWrite);
                    data.WriteTo.Remove(readWrite);
                }

                // Runs after AddrsToCodeList is complete, since arrow rows are indexed by its
                // entries.
                BuildArrows(data, func);

                foreach (var pair in m_jsonPDB.CodeLabels)
                {
                    var address = pair.Key;
                    // Only labels strictly inside the function count; the start label itself is
                    // excluded.
                    if (address > key && address < endAddr)
                    {
                        var labelFull = pair.Value;
                        // Labels with a "._" part map their text after the first dot to the full
                        // label, e.g. "main._loop" gives "_loop".
                        if(labelFull.Contains("._"))
                        {
                            int dotPos = labelFull.IndexOf('.');
                            var labelLocal = labelFull.Substring(dotPos + 1);
                            data.LocalToFullCodeLabels[labelLocal] = labelFull;
                            if(m_echo)
                                Console.WriteLine(labelFull + " " + labelLocal + "\n");
                        }
                    }
                }

                m_jsonPDB.funcData.Add(data);

                if (m_echo)
                    Console.WriteLine("\n\n");

            }
        }

        /// <summary>
        /// Classifies each label by what the listing shows at its value. An address with any memory
        /// line becomes a variable label; one with only instruction lines becomes a code label.
        /// ;&amp;&amp;ForcedStop markers on the label's lines are registered with the code tree.
        /// Values are hex after a leading $, otherwise decimal.
        /// </summary>
        static void BuildCodeDataVariables()
        {
            foreach (var codeVar in m_classifiedTassLabels)
            {
                int addr = -1;

                if (codeVar.value.StartsWith("$"))
                {
                    // A failed parse leaves addr at 0, which the addr > 0 test below rejects, as
                    // it does address 0 itself.
                    Int32.TryParse(codeVar.value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out addr);
                }
                else
                {
                    Int32.TryParse(codeVar.value, out addr);
                }

                if (addr > 0)
                {
                    // labels have to have a value, otherwise they are useless
                    if (m_addressToLines.ContainsKey(addr))
                    {
                        var viceListLines = m_addressToLines[addr];

                        bool bHaveSomeMemory = false;
                        bool bHaveCodeStuff = false;
                        foreach (var viceListLine in viceListLines)
                        {
                            if((viceListLine.classificationFlags & (int)TassList.ClassificationFlags.HasMemory) == (int)TassList.ClassificationFlags.HasMemory)
                            {
                                bHaveSomeMemory = true;
                            }
                            if((viceListLine.classificationFlags & (int)TassList.ClassificationFlags.HasMonitor) == (int)TassList.ClassificationFlags.HasMonitor)
                            {
                                // could get false results for things like
                                // kernal labels, because they also list actual
                                // redirect addresses within the listing, ie 0314: ba 31
                                if (!viceListLine.original.Contains(".block") && !viceListLine.original.Contains(".section"))
                                {
                                    // .block and .section lines are skipped, since the contents are inside
                                    // and can lead to false positives
                                    bHaveCodeStuff = true;
                                }

                                if(viceListLine.original.Contains(";&&ForcedStop"))
                                {
                                    m_CodeTree.AddForcedStop(addr);
                                }
                            }
                        }

                        // Memory takes priority: an address with any memory line is a variable
                        // even if it also has instruction lines.
                        if (bHaveSomeMemory)
                        {
                            m_jsonPDB.VariableLabels[addr] = codeVar.label;
                        }
                        else if (bHaveCodeStuff)
                        {
                            string completeLine = viceListLines[0].original; // a line without a line number has no listLineNumber
                            // Only the first listing line at this address is checked for the
                            // ;&&NotCodeEntry marker.
                            if (!completeLine.Contains(";&&NotCodeEntry"))
                            {
                                m_jsonPDB.CodeLabels[addr] = codeVar.label;
                            }
                        }
                    }
                    else
                    {
                        // found a label that has a value but isnt on any of the addresses
                        int ln = codeVar.lineNum;
                        string fn = codeVar.file;

                        // For a label whose value has no listing lines, the label file's file name
                        // and one-based line number locate its source line, which is checked for a
                        // forced stop marker.
                        int fnn = m_FilenameToFileNum[fn];

                        string fileLine = m_fileNumToFileData[fnn][ln-1];

                        if(fileLine.Contains(";&&ForcedStop"))
                        {
                            m_CodeTree.AddForcedStop(addr);
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Parses every listing line into m_classifiedTassLines, indexes lines with a positive
        /// address in m_addressToLines and registers forced stops. filenum is passed by reference
        /// to the parser and read after each line, so a file declaration maps the current number to
        /// its file name. Only the first declaration for a number is kept.
        /// </summary>
        static void ClassifyTassList()
        {
            int filenum = 0;
            for (int i = 0; i < m_tassListFileLines.Length; i++)
            {
                var parsedLine = TassList.Parser.buildAndFilloutTassListLine(m_tassListFileLines[i], i, ref filenum);
                m_classifiedTassLines[i] = parsedLine;

                int addr = parsedLine.address;
                if (addr > 0)
                {
                    if (m_addressToLines.ContainsKey(addr))
                    {
                        m_addressToLines[addr].Add(parsedLine);
                    }
                    else
                    {
                        m_addressToLines[addr] = new List<TassList.Line>(4);
                        m_addressToLines[addr].Add(parsedLine);
                    }
                    if(parsedLine.original.Contains(";&&ForcedStop"))
                    {
                        m_CodeTree.AddForcedStop(addr);
                    }
                }

                if ((parsedLine.classificationFlags & (int)TassList.ClassificationFlags.DeclaresFile) != 0)
                {
                    if (!m_fileNumToFilename.ContainsKey(filenum))
                    {
                        var filename = TassList.Parser.getFilenameFromFileDeclare(parsedLine);
                        m_fileNumToFilename[filenum] = filename;
                        m_FilenameToFileNum[filename] = filenum;
                    }
                }

            }

           

        }

        /// <summary>
        /// Draws box-drawing branch arrows to the left of a function's display lines. Branches
        /// whose target lies outside the function are dropped, and the rest are sorted by distance
        /// and placed into columns. Each pass adds one column and draws every remaining branch
        /// whose span does not cross an endpoint row of a branch already drawn in that pass. Every
        /// pass inserts its column at the front of each row, so the shortest branches, drawn first,
        /// end up nearest the code.
        /// </summary>
        static void BuildArrows(FunctionData data, CodeTree6502.ASMFunction func)
        {
            var branchPairs = func.GetBranchPairs();

         
            // build a sorted list of small-delta
            var deltaSortedList = new List<DeltaInfo>(branchPairs.Length);

            // No branches means no arrow prefix at all.
            if (branchPairs.Length == 0)
                return;

            for (int i = 0; i < branchPairs.Length; i++)
            {
                var destAddr = branchPairs[i][1];

                // If we are outside function, ignore it
                if (func.IsAddressOutsideFunc(destAddr))
                    continue;

                DeltaInfo info = new DeltaInfo();

                info.delta = Math.Abs(branchPairs[i][0] - branchPairs[i][1]);
                info.start = branchPairs[i][0];
                info.end = branchPairs[i][1];
                deltaSortedList.Add(info);

            }

            deltaSortedList.Sort((a, b) => a.delta.CompareTo(b.delta));

            // build array of arrow line text

            int buffLen = data.AddrsToCodeList.Count;
            List<BranchItem> items = new List<BranchItem>(deltaSortedList.Count);
            var charArray = new List<StringBuilder>(buffLen);
            // Index of the last column in each row; it starts at -1 so the first pass makes it 0.
            int actualBufferLineLen = -1;
            for (int i = 0; i < buffLen; i++)
            {
                charArray.Add(new StringBuilder(string.Empty));
            }

            for (int k = 0; k < deltaSortedList.Count; k++)
            {
                BranchItem item = new BranchItem();
                item.startAddress = Math.Min(deltaSortedList[k].start, deltaSortedList[k].end);
                item.endAddress = Math.Max(deltaSortedList[k].start, deltaSortedList[k].end);
                // A branch from a higher to a lower address has its arrow on the lower (start)
                // row. For example, $1005 to $1000 gives startAddress $1000, endAddress $1005 and
                // arrowAtStart true.
                item.arrowAtStart = deltaSortedList[k].start > deltaSortedList[k].end;

                // Ends are clamped to the function's range before their rows are located.
                if (item.startAddress < data.StartAddr)
                    item.startAddress = data.StartAddr;

                if (item.endAddress > data.EndAddr)
                    item.endAddress = data.EndAddr;


                if (item.startAddress <= data.EndAddr)
                {
                    // We are in this function

                    // Find out where in the array the source/dest of this branch is

                    int i = 0;
                    // Finds the first section whose address is at or above each end, continuing
                    // from startLine for the end row. With sections $1000, $1002 and $1005, the
                    // example branch gets startLine 0 and EndLine 2.
                    while (item.startAddress > data.AddrsToCodeList[i].Key)
                    {
                        i++;
                    }

                    item.startLine = i;

                    while (item.endAddress > data.AddrsToCodeList[i].Key)
                    {
                        i++;
                    }

                    item.EndLine = i;

                    items.Add(item);
                }
            }

            var itemsLeftToDraw = items;

            // Each pass can always draw its first item because completedItems starts empty, so the
            // loop ends after at most one pass per branch.
            do
            {
                items = new List<BranchItem>(itemsLeftToDraw);
                List<BranchItem> completedItems = new List<BranchItem>(items.Count);
                for (int i = 0; i < buffLen; i++)
                {
                    charArray[i].Insert(0, ' ');
                }
                actualBufferLineLen++;

                itemsLeftToDraw = new List<BranchItem>(items.Count);

                for (int j = 0; j < items.Count; j++)
                {
                    var item = items[j];

                    bool bFreeLine = true;

                    for (int k = 0; k < completedItems.Count; k++)
                    {
                        var doneItem = completedItems[k];

                        // A conflict is an already drawn branch whose start or end row lies
                        // strictly inside this branch's span; shared endpoint rows are allowed.
                        bool accrossFreeLine = doneItem.startLine > item.startLine && doneItem.startLine < item.EndLine;
                        bool somewhatFreeLine = doneItem.EndLine > item.startLine && doneItem.EndLine < item.EndLine;
                        if (accrossFreeLine || somewhatFreeLine)
                        {
                            // cannot output this one as top line is occupied between our start and end
                            bFreeLine = false;
                            break;
                        }
                    }

                    if (!bFreeLine)
                    {
                        itemsLeftToDraw.Add(item);
                        continue;
                    }

                    completedItems.Add(item);


                    // The new column is index 0, where the corner and vertical glyphs go.
                    // CompleteArrowLine fills columns 1 to actualBufferLineLen on the endpoint
                    // rows.
                    charArray[item.startLine][0] = '╔';
                    CompleteArrowLine(charArray, actualBufferLineLen, item.arrowAtStart, item.startLine);
                    for (int i = item.startLine + 1; i < item.EndLine; i++)
                    {
                        charArray[i][0] = '║';
                    }
                    charArray[item.EndLine][0] = '╚';
                    // The end row gets the arrow when the start row did not, so each branch shows
                    // one arrowhead on its target row.
                    CompleteArrowLine(charArray, actualBufferLineLen, !item.arrowAtStart, item.EndLine);

                }
            }
            while (itemsLeftToDraw.Count > 0);

            // Every code line in a section gets its row's arrow string as a prefix, so all rows
            // have equal width.
            for (int i = 0; i < buffLen; i++)
            {
                string arrowLine = charArray[i].ToString();
                var kvp = data.AddrsToCodeList[i];
                var arrowList = kvp.Value;
                for (int j = 0; j < arrowList.Count; j++)
                {
                    arrowList[j] = arrowLine + arrowList[j];
                }
            }
        }

        /// <summary>
        /// Draws the horizontal stroke on one endpoint row from column 1 to bufferlen. Blanks
        /// become '═', except that the last column becomes '&gt;' when showArrow is set. A crossed
        /// '║' becomes '╬', and other characters, such as corners from other branches, are left
        /// unchanged.
        /// </summary>
        static void CompleteArrowLine(List<StringBuilder> charArray,int bufferlen, bool showArrow, int activeLine)
        {
            for (int i = 1; i <= bufferlen; i++)
            {
                if (charArray[activeLine][i] == ' ')
                {
                    if (showArrow)
                    {
                        if (i == bufferlen)
                        {
                            charArray[activeLine][i] = '>';
                        }
                        else
                        {
                            charArray[activeLine][i] = '═';
                        }
                    }
                    else
                    {
                        charArray[activeLine][i] = '═';
                    }
                }
                else if (charArray[activeLine][i] == '║')
                {
                    charArray[activeLine][i] = '╬';
                }
            }
        }

        /// <summary>
        /// Writes a monitor script of break commands. Each label containing ASSERT gets one
        /// conditional break, in label-file order, and each label containing BREAK then gets one
        /// unconditional break. Each assert also becomes an AssertData entry in
        /// m_jsonPDB.AssertInfo, numbered from 1. Assert conditions and messages come from the
        /// label's source line split on ';'.
        /// </summary>
        static void BuildViceFile(string fileName)
        {
            int assertNum = 1;
            var outputLabels = new List<TassLabels.Line>(32);
            var outputFile = string.Empty;
            foreach (var label in m_classifiedTassLabels)
            {
                if(label.label.Contains("BREAK"))
                {
                    // We dont want to break at the offset value; we want to break at the label
                    outputLabels.Add(label);
                }

                else if(label.label.Contains("ASSERT"))
                {
                    // Label line numbers are one-based.
                    int fileNum = m_FilenameToFileNum[label.file];
                    var lineData = m_fileNumToFileData[fileNum][label.lineNum-1];

                    // splitted[1] is the condition and splitted[2] the message, so the source line
                    // needs at least two ';' separators.
                    var splitted = lineData.Split(';');

                    var outputText = "break ";
                    int addrNum = -1;
                    // A value containing $ is used as written in the command and parsed as hex
                    // from after the $. Otherwise the decimal value is reformatted as four hex
                    // digits, e.g. 4096 gives $1000.
                    if(label.value.Contains("$"))
                    {
                        outputText += label.value;
                        addrNum = Convert.ToInt32(label.value.Substring(label.value.IndexOf("$") + 1), 16);
                        
                    }
                    else
                    {
                        addrNum = int.Parse(label.value);
                        outputText += "$" + addrNum.ToString("X4");
                    }

                    AssertData ad = new AssertData();
                    ad.Address = addrNum;
                    ad.Num = assertNum;

                    try
                    {
                        // Walks down to the nearest code label at or below the assert address. If
                        // none exists, addrNum reaches -1, the lookup throws, and the label is
                        // recorded as Unknown.
                        while (addrNum >= 0 && !m_jsonPDB.CodeLabels.ContainsKey(addrNum))
                        {
                            addrNum--;
                        }
                        ad.Label = m_jsonPDB.CodeLabels[addrNum];
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Unable to find label for Assert " + lineData);
                        ad.Label = "Unknown";
                    }

                    // Operators are swapped through % placeholders so no replacement is matched
                    // again by a later one: == and != swap, < and > swap, and <= and >= swap. The
                    // two-character forms are replaced first so their < or > is not taken alone;
                    // e.g. "a == 1" becomes "a %= 1", then "a != 1".
                    var condition = splitted[1];
                    condition = condition.Replace("==", "%=");
                    condition = condition.Replace("!=", "%!");
                    condition = condition.Replace("<=", "%l");
                    condition = condition.Replace(">=", "%g");
                    condition = condition.Replace("<", "%<");
                    condition = condition.Replace(">", "%>");

                    condition = condition.Replace("%=", "!=");
                    condition = condition.Replace("%!", "==");
                    condition = condition.Replace("%<", ">");
                    condition = condition.Replace("%>", "<");
                    condition = condition.Replace("%l", ">=");
                    condition = condition.Replace("%g", "<=");

                    ad.Condition = condition;
                    ad.Msg = splitted[2];

                    m_jsonPDB.AssertInfo.Add(ad);


                    // The resulting command reads, for example, "break $1000 if a != 1".
                    outputText += " if " + condition + Environment.NewLine;

                    outputFile += outputText;
                    assertNum++;
                }
            }

            // BREAK labels are written after all asserts, with decimal values reformatted as hex
            // as above.
            foreach (var label in outputLabels)
            {
                var outputText = "break ";
                if (label.value.Contains("$"))
                {
                    outputText += label.value;
                }
                else
                {
                    int addrNum = int.Parse(label.value);
                    outputText += "$" + addrNum.ToString("X4");
                }

                outputFile += outputText + Environment.NewLine;
            }

            File.WriteAllText(fileName, outputFile);
        }
    }
}
