/*
 * Loads a C64 PRG image into a 64K address array, walks its 6502 code from given entry points, and
 * builds a graph of blocks that it then folds into loops, if blocks, if-else blocks, straight runs
 * and function groups. BuildTreeStartingAt decodes reachable code with ParseForEntryPoints,
 * collecting every address that a jump, call or branch reaches, then cuts the code into one
 * ASMFunction per entry with ParseForBlocks. DoubleLinkFuncs gives each block its parents, which
 * the merge passes in AnaylseAndCompactTree test. Every merge goes through
 * ReplaceNodesWithNewFunctionFrom, which keeps the function table and the entry list in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cpu6502;

namespace CodeTree6502
{
	public class Tree
	{
		const int kMemSize = 65536;
		MemoryState[] m_C64RamAccess;
		/// <summary>
		/// Holds -1 for each byte that no PRG loaded and 0–255 otherwise; decoding stops at the
		/// first -1 opcode.
		/// </summary>
		int[] m_C64Ram;

		/// <summary>
		/// Sorted set of block starts; ParseForBlocks ends a block at the next key after its start,
		/// so adding an address here splits blocks.
		/// </summary>
		SortedList<int, int> m_knownJumpJsrEntryPoints;
		/// <summary>
		/// Blocks keyed by StartAddress; a merge removes its parts and adds the result under the
		/// first part's start.
		/// </summary>
		Dictionary<int, ASMFunction> m_functionTable;
		Stack<int> m_needToLookAtStack;
		SortedList<int, int> m_asmLineList;
		Dictionary<int, int[]> m_asmLineToCodeDic;
		List<int> m_forcedStops;

		public Tree()
		{
			m_C64RamAccess = new MemoryState[kMemSize];
			m_C64Ram = new int[kMemSize];

			for(int i=0;i<kMemSize;i++)
			{
				m_C64Ram[i] = -1;
				m_C64RamAccess[i] = new MemoryState();
			}

			m_knownJumpJsrEntryPoints = new SortedList<int, int>(256);
			m_functionTable = new Dictionary<int, ASMFunction>(256);
			m_needToLookAtStack = new Stack<int>(32);
			m_asmLineList = new SortedList<int, int>(1024);
			m_asmLineToCodeDic = new Dictionary<int, int[]>(1024);
			m_forcedStops = new List<int>(16);
		}

		public void AddUniqueToKnownJXXEntryPoints(int pc)
		{
			if(!m_knownJumpJsrEntryPoints.ContainsKey(pc))
			{
				m_knownJumpJsrEntryPoints.Add(pc, pc);
			}
		}

		/// <summary>
		/// The first two file bytes give the load address and the remaining bytes are copied upward
		/// from there; addresses the file does not cover stay -1.
		/// </summary>
		public void OpenPRG(string filename)
		{
			byte[] data = File.ReadAllBytes(filename);

			int startAddr = OpcodeInfo.Calculate16BitAddress(data[0], data[1]);
			int dataStart = 2; // first 2 bytes are the destination start addr

			while (dataStart < data.Length)
			{
				m_C64Ram[startAddr] = data[dataStart++];
				startAddr++;
			}
		}

		/// <summary>
		/// A merge of n nodes removes n entry keys and adds one, so an unchanged entry count after
		/// a round means no pass merged anything and the loop can stop. The passes read parent
		/// sets, which in this class are filled by DoubleLinkFuncs, so that has to run first.
		/// </summary>
		public void AnaylseAndCompactTree()
		{
			int prevCount = m_knownJumpJsrEntryPoints.Count;
			int thisCount = prevCount;

			do
			{
				prevCount = thisCount;
				FindAndMergeDirectLoops();
				FindAndMergeSingleBranches();
				FindAndMergeIfElseBlocks();
				FindAndMergeRuns();
				thisCount = m_knownJumpJsrEntryPoints.Count;
			} while (thisCount != prevCount);

			FindAndBuildFunctions();
		}

		public Dictionary<int, ASMFunction> GetAsmFunctions()
		{
			return m_functionTable;
		}

		public string GetTreeAsString()
		{
			string retStr = "";
			foreach(int v in m_functionTable.Keys)
			{
				ASMFunction func = m_functionTable[v];
				retStr += func.MakeASummery() + Environment.NewLine;
			}
			return retStr;
		}

		/// <summary>
		/// Works in generations: the pending stack is copied and then cleared, so targets found
		/// while parsing go into the next generation. Copying a Stack through its constructor
		/// reverses it, so each generation is popped in push order.
		/// </summary>
		public void BuildTreeStartingAt(int PC)
		{
			m_needToLookAtStack.Push(PC);
			bool needToContinue = true;
			while(m_needToLookAtStack.Count>0 & needToContinue)
			{
				Stack<int> needToLookAt = new Stack<int>(m_needToLookAtStack); // copy list
				m_needToLookAtStack.Clear(); // to recive new data
				needToContinue = false;
				while (needToLookAt.Count > 0)
				{
					int newPC = needToLookAt.Pop();
					if (m_forcedStops.IndexOf(newPC) >= 0) // forced no follows
					{
						continue;
					}

					if (m_C64RamAccess[newPC].Unknown)
					{
						if (!m_knownJumpJsrEntryPoints.ContainsKey(newPC))
						{
							m_knownJumpJsrEntryPoints.Add(newPC, newPC);
						}

						needToContinue = true;
						try
						{
							ParseForEntryPoints(newPC);
						}
						catch (Exception e)
						{
							// A failing parse is logged, and the walk goes on with the remaining
							// addresses.
							Console.WriteLine(e.Message);
							Console.WriteLine("started looking at " + newPC.ToString("X4"));
						}
					}
				}
			}

			// after done, make a class for each entry point
			foreach(int entryPoint in m_knownJumpJsrEntryPoints.Keys)
			{
				// Entries that land on a forced stop get no block, and an entry whose block runs
				// into unloaded memory is skipped because ParseForBlocks returns null.
				if (!m_functionTable.ContainsKey(entryPoint) && ShouldAddressBeFollowed(entryPoint))
				{
					ASMFunction func = ParseForBlocks(entryPoint);
					if (func != null)
					{
						m_functionTable.Add(func.StartAddress, func);
					}
				}
			}
			
		}

		/// <summary>
		/// A call is linked like a jump: the target gains the caller's start as a parent, not as a
		/// caller. Links into a target whose range holds the source's start are skipped, and
		/// targets without a block are logged.
		/// </summary>
		public void DoubleLinkFuncs()
		{
			foreach (ASMFunction func in m_functionTable.Values)
			{
				foreach (int jmpAddr in func.GetJumps())
				{
					try
					{
						ASMFunction other = m_functionTable[jmpAddr];
						if (other.IsAddressOutsideFunc(func.StartAddress))
						{
							other.AddParent(func.StartAddress);
						}
					}
					catch
					{
						Console.WriteLine("Unable to find " + jmpAddr.ToString("X4") + " from func at " + func.StartAddress.ToString("X4"));
					}
				}

				foreach (int jstAddr in func.GetCalls())
				{
					try
					{
						ASMFunction other = m_functionTable[jstAddr];
						if (other.IsAddressOutsideFunc(func.StartAddress))
						{
							other.AddParent(func.StartAddress);
						}
					}
					catch
					{
						Console.WriteLine("Unable to find " + jstAddr.ToString("X4") + " called from func at " + func.StartAddress.ToString("X4"));
					}
				}
			}
		}

		/// <summary>
		/// Merges blocks A and B when A's only jump leaves A for B, B lies higher and jumps back to
		/// A's start, and B has at most one parent. Example: A $1000–$1004 flows to $1004, and B
		/// $1004–$100A branches to $1000 and falls to $100A; they become one Loop $1000–$100A whose
		/// only jump is $100A.
		/// </summary>
		public void FindAndMergeDirectLoops()
		{
			MarkAllFuncNotVisited();
			bool subCallNewLoopCreation = true;
			while (subCallNewLoopCreation)
			{
				subCallNewLoopCreation = false;
				foreach (ASMFunction func in m_functionTable.Values)
				{
					if (func.Visited == false)
					{
						func.Visited = true;
						if (func.HasASingleChild())
						{
							if (func.GetNumberOfExternalJumps() > 0)
							{
								try
								{
									int jumpAddress = func.GetFirstExternalJump();
									ASMFunction target = m_functionTable[jumpAddress];
									if (func.StartAddress < target.StartAddress)
									{
										int[] targetsChildsJmps = target.GetJumps();
										if (IsIntInArray(func.StartAddress, targetsChildsJmps))
										{
											if (target.HasZeroOrOneParent())
											{
												// replace these two functions with a new one
												ASMFunction newFunc = ReplaceNodesWithNewFunctionFrom(new ASMFunction[2] { func, target });
												newFunc.AppendExtraString("Loop");
												newFunc.FuncType = ESubFunctionType.Loop;
												subCallNewLoopCreation = true;
												// Breaking right after the merge matters, because
												// the table has changed and moving the enumeration
												// on would throw. Visited flags are kept, so the
												// rescan skips blocks already tested, while the new
												// block starts unvisited and is tested.
												break;
											}

										}
									}
								}
								catch
								{
									continue;
								}


							}
						}
					}
				}
			}


		}

		/// <summary>
		/// Finds a block with exactly two external jumps to existing blocks and merges it with one
		/// target that only flows to the other target, giving an IfBlock. Example: head $2000–$2004
		/// branches to $2010 and falls to $2004; block $2004–$2010 flows to $2010, so as dangler 0
		/// its one external jump equals dangler 1's address, and the pair becomes $2000–$2010.
		/// </summary>
		public void FindAndMergeSingleBranches()
		{
			MarkAllFuncNotVisited();
			bool subCallNewLoopCreation = true;
			while (subCallNewLoopCreation)
			{
				subCallNewLoopCreation = false;

				// find a node with two child functions
				bool foundNode = false;
				ASMFunction foundNodeFunc = null;
				List<ASMFunction> danglerNodes = new List<ASMFunction>(16);
				List<int> danglerIntTable = new List<int>(16);
				foreach (ASMFunction func in m_functionTable.Values)
				{
					if (func.Visited == false)
					{

						// check if func has 2 external nodes
						if (func.GetNumberOfExternalJumps() == 2)
						{
							danglerNodes.Clear(); // none of an earlier block's branches
							danglerIntTable.Clear();
							int[] jumpAdresses = func.GetJumps();
							foreach (int j in jumpAdresses)
							{
								if (func.IsAddressOutsideFunc(j)) // if this jump is outside, its a branch
								{
									// add to branch set
									if (m_functionTable.ContainsKey(j))
									{
										danglerNodes.Add(m_functionTable[j]);
										danglerIntTable.Add(j);
										// Danglers follow the sorted jump order, so index 0 is the
										// lower target.
										if (danglerNodes.Count >= 2)
										{
											foundNode = true;
										}
										foundNodeFunc = func;
									}
									else
									{
										Console.WriteLine("Merge single branches unable to find function for target $" + j.ToString("X4"));
									}
								}

							}
						}

						func.Visited = true;
						if (foundNode)
						{
							break;
						}
					}
				}

				// When neither dangler qualifies, the head stays visited and the next scan moves
				// on to other blocks; the loop ends once a scan finds no such head.
				if (foundNode)
				{
					subCallNewLoopCreation = true;

					bool canMerge0 = false;
					bool canMerge1 = false;

					if (danglerNodes[0].GetNumberOfExternalJumps() == 1 &&
						danglerNodes[0].HasZeroCallers() &&
						danglerNodes[0].HasZeroOrOneParent() &&
						danglerNodes[0].GetFirstExternalJump() == danglerIntTable[1]
						)
					{
						canMerge0 = true;
					}

					if (danglerNodes[1].GetNumberOfExternalJumps() == 1 &&
						danglerNodes[1].HasZeroCallers() &&
						danglerNodes[1].HasZeroOrOneParent() &&
						danglerNodes[1].GetFirstExternalJump() == danglerIntTable[0]
						)
					{
						canMerge1 = true;
					}

					if (canMerge0 | canMerge1)
					{
						ASMFunction func;
						if (canMerge0)
						{
							func = ReplaceNodesWithNewFunctionFrom(new ASMFunction[2] { foundNodeFunc, danglerNodes[0] });
						}
						else
						{
							func = ReplaceNodesWithNewFunctionFrom(new ASMFunction[2] { foundNodeFunc, danglerNodes[1] });
						}

						
						func.AppendExtraString("If");
						func.FuncType = ESubFunctionType.IfBlock;
						foundNodeFunc.Visited = false; // reset to try to make it do more for merge
					}



				}
			}

		}

		/// <summary>
		/// Looks for a head whose two external jumps reach blocks that each have one parent, no
		/// callers, at most one external jump and the same first external jump, which is the join
		/// point. Two branches with no external jump both give -1 and so also match.
		/// </summary>
		public void FindAndMergeIfElseBlocks()
		{
			MarkAllFuncNotVisited();
			bool subCallNewLoopCreation = true;
			while (subCallNewLoopCreation)
			{
				subCallNewLoopCreation = false;

				bool foundMatch = false;
				List<ASMFunction> matches = new List<ASMFunction>(3);

				foreach (ASMFunction f in m_functionTable.Values)
				{
					if (f.Visited)
					{
						continue;
					}

					List<ASMFunction> targs = new List<ASMFunction>(16);
					List<int> targAddr = new List<int>(16);

					matches.Clear();

					f.Visited = true;

					if (f.GetNumberOfExternalJumps() == 2)
					{
						foreach (int addr in f.GetJumps())
						{
							if (f.IsAddressOutsideFunc(addr) && m_functionTable.ContainsKey(addr)) // if this jump is outside, its a branch
							{
								targs.Add(m_functionTable[addr]);
								targAddr.Add(addr);
							}
						}

						if (targAddr.Count < 2)
						{
							continue; // a branch goes where no function is, such as memory that was not loaded
						}

						ASMFunction branch0 = m_functionTable[targAddr[0]];
						ASMFunction branch1 = m_functionTable[targAddr[1]];

						if (branch0.GetNumberOfExternalJumps() <= 1 && branch0.GetNumParents() == 1 && branch0.HasZeroCallers() &&
							branch1.GetNumberOfExternalJumps() <= 1 && branch1.GetNumParents() == 1 && branch1.HasZeroCallers() &&
							branch0.GetFirstExternalJump() == branch1.GetFirstExternalJump()
							)
						{
							foundMatch = true; // this could be a if{}else{ blcok
							subCallNewLoopCreation = true;
							matches.Add(f);
							matches.Add(branch0);
							matches.Add(branch1);
							break;
						}
					}
				}

				if (foundMatch)
				{
					// check the addr order
					List<ASMFunction> orderedList = new List<ASMFunction>();
					orderedList.Add(matches[0]);
					if (matches[1].StartAddress > matches[0].StartAddress)
					{
						orderedList.Add(matches[1]);
					}
					else
					{
						orderedList.Insert(0, matches[1]);
					}

					int insertPoint = 1;
					if (matches[2].StartAddress < orderedList[0].StartAddress)
					{
						insertPoint = 0;
					}
					else if(matches[2].StartAddress > orderedList[1].StartAddress)
					{
						insertPoint = 2;
					}
					orderedList.Insert(insertPoint, matches[2]);

					// now make sure order is f0->f1->f2 in memory ++
					if (orderedList[0].EndAddress != orderedList[1].StartAddress | orderedList[1].EndAddress != orderedList[2].StartAddress)
					{
						continue; // not contiguous, look for another
					}

					ASMFunction func = ReplaceNodesWithNewFunctionFrom(orderedList.ToArray());
					func.FuncType = ESubFunctionType.IfElseBlock;
					func.AppendExtraString("IfElse");
				}
			}
		}

		/// <summary>
		/// Each round clears Visited, climbs from every block to the earliest block of its
		/// single-parent chain and extends forward from there. Chains of two or more are merged
		/// only after the scan, because changing the table while enumerating it would throw. Rounds
		/// repeat until none is found, and then single branches are tried again on the merged
		/// blocks.
		/// </summary>
		public void FindAndMergeRuns()
		{
			bool subCallNewLoopCreation = true;
			while (subCallNewLoopCreation)
			{
				MarkAllFuncNotVisited();

				List<List<ASMFunction>> mergeList = new List<List<ASMFunction>>(8);

				foreach (ASMFunction func in m_functionTable.Values)
				{
					ASMFunction startOfChain = MoveUpChainToFindEarlierSingleParent(func);

					if (func.Visited == false)
					{
						List<ASMFunction> candidates = new List<ASMFunction>(8);
						candidates.Add(startOfChain);
						FindAndMergeSingleChainRuns( startOfChain, ref candidates);
						if (candidates.Count > 1)
						{
							mergeList.Add(candidates);
						}
					}
				}
				if (mergeList.Count >= 1)
				{
					subCallNewLoopCreation = true;
				}
				else
				{
					subCallNewLoopCreation = false;
				}
				foreach (List<ASMFunction> cand in mergeList)
				{
					ASMFunction newFunc = ReplaceNodesWithNewFunctionFrom(cand.ToArray());
					newFunc.AppendExtraString("Run");
					newFunc.FuncType = ESubFunctionType.Run;
				}
			}

			FindAndMergeSingleBranches();
		}

		/// <summary>
		/// Appends blocks while the current one has one external jump to an unvisited block that
		/// has one parent and no callers and starts where the last candidate ends. Example:
		/// $4000–$4003, $4003–$4008 and $4008–$400A, each flowing into the next, become one Run
		/// $4000–$400A. Recursion depth grows with chain length.
		/// </summary>
		public void FindAndMergeSingleChainRuns(ASMFunction asmfunction, ref List<ASMFunction> candigates)
		{
			asmfunction.Visited = true;
			// is single chain node .. then 
			if (asmfunction.GetNumberOfExternalJumps() == 1)
			{
				int jumpTarget = asmfunction.GetFirstExternalJump();
				try
				{
					ASMFunction target = m_functionTable[jumpTarget];

					if (target.Visited == false && target.GetNumParents() == 1 && target.HasZeroCallers())
					{
						bool canAdd = true;
						// but only if the target FROM address is same as the this end address - i.e. contiguous functions!!
						if (candigates.Count > 0 && candigates[candigates.Count - 1].EndAddress != target.StartAddress)
						{
							canAdd = false;
						}

						if (canAdd)
						{
							candigates.Add(target);
							FindAndMergeSingleChainRuns(target, ref candigates);
						}
					}
				}
				catch
				{
					// not to worry if cannot find target!
				}
			}
		}
		/// <summary>
		/// FUNCTION creation
		/// </summary>
		public void FindAndBuildFunctions()
		{
			// Groups a root block, one with no parents or callers, with its direct jump targets
			// into a FuncGroup when every target other than the root has no callers and all of its
			// parents inside the group. Visited is cleared only here and the new group is marked
			// visited, so each block is examined as a head at most once.
			MarkAllFuncNotVisited();
			bool subCallNewFuncCreation = true;
			while (subCallNewFuncCreation)
			{
				subCallNewFuncCreation = false;

				bool foundFunc = false;
				List<ASMFunction> funcLinks = new List<ASMFunction>();

				foreach (ASMFunction func in m_functionTable.Values)
				{
					if (func.Visited)
					{
						continue;
					}

					func.Visited = true;

					if (func.IsParentHead())
					{
						funcLinks.Clear(); // none of an earlier head's children
						AppendAllChildren(func, ref funcLinks);

						if(funcLinks.Count >= 2)
						{
							subCallNewFuncCreation = true;
							foundFunc = true;

							// check all funcLinks are within parents
							foreach(ASMFunction child in funcLinks)
							{
								if (child != func)
								{
									if (!child.HasZeroCallers())
									{
										foundFunc = false;
										break;
									}

									foreach (int p in child.GetParents())
									{
										ASMFunction parent = m_functionTable[p];
										if (funcLinks.IndexOf(parent) < 0)
										{
											foundFunc = false;
											break;
										}
									}
								}
							}
							if (foundFunc)
							{
								break; // jump out!
							}
						}
					}
				}

				if (foundFunc)
				{
					ASMFunction func = ReplaceNodesWithNewFunctionFrom(funcLinks.ToArray());
					func.AppendExtraString(" FUNC");
					func.FuncType = ESubFunctionType.FuncGroup;
					func.Visited = true;
				}
			}
		}

		public bool IsAddrAlreadyKnown(int addr)
		{
			return m_knownJumpJsrEntryPoints.ContainsKey(addr);
		}

		public void AddForcedStop(int addr)
		{
			if (m_forcedStops.IndexOf(addr) < 0)
			{
				m_forcedStops.Add(addr);
			}
		}

		//---------------------

		protected void AppendAllChildren(ASMFunction func, ref List<ASMFunction> children)
		{
			// Adds func and then each jump target that has a block, without duplicates; calls are
			// not followed, and the targets' own jumps are not added.
			if(children.IndexOf(func) < 0)
			{
				children.Add(func);
			}

			foreach(int jmpTo in func.GetJumps())
			{
				if (!m_functionTable.ContainsKey(jmpTo))
				{
					continue; // no function where memory was not loaded
				}
				ASMFunction onward = m_functionTable[jmpTo];
				if (children.IndexOf(onward) < 0)
				{
					children.Add(onward);
				}

				// but we do not look at calls
			}

			
		}

		
		/// <summary>
		/// Walks back while the block has one parent and no callers and that parent is unvisited
		/// with exactly one external jump, then returns the earliest block reached; contiguity is
		/// checked later, going forward, by FindAndMergeSingleChainRuns.
		/// </summary>
		protected ASMFunction MoveUpChainToFindEarlierSingleParent(ASMFunction start)
		{
			bool cont = true;

			while (cont) // follow back single parents
			{
				cont = false;

				if (start.ShouldCheckParentForMerge())
				{
					int parentInt = start.GetParents()[0];

					ASMFunction parent = m_functionTable[parentInt];
					if (!parent.Visited && parent.GetNumberOfExternalJumps() == 1)
					{
						start = parent;
						cont = true;
					}
				}

			}

			return start;
		}

		/// <summary>
		/// Decodes instructions in a straight line from PC, stopping at an unloaded opcode, a
		/// return, a jump or a forced stop. Jump and call targets are pushed for the next
		/// generation and recorded as entries; a branch also records PC+2, its fall-through, as an
		/// entry so that a block ends there, but does not push it, since decoding carries on into
		/// it.
		/// </summary>
		protected void ParseForEntryPoints(int PC)
		{
			bool keepLooking = true;

			try
			{
				while (keepLooking)
				{
					int data = m_C64Ram[PC];
					if (data < 0)
					{
						return;
					}

					// check to follow any jumps (and branches)
					if (OpcodeInfo.IsOpcodeJSR(data) || OpcodeInfo.IsOpcodeJump(data))
					{
						int addr = OpcodeInfo.Calculate16BitAddress(m_C64Ram[PC + 1], m_C64Ram[PC + 2]);
						if (ShouldAddressBeFollowed(addr))
						{
							m_needToLookAtStack.Push(addr);
							AddUniqueToKnownJXXEntryPoints(addr);
						}
					}
					else if (OpcodeInfo.IsOpcodeBranch(data))
					{
						int addr = OpcodeInfo.CalculateNewPCFromBranch(PC, m_C64Ram[PC + 1]);
						if (ShouldAddressBeFollowed(addr))
						{
							m_needToLookAtStack.Push(addr);
							AddUniqueToKnownJXXEntryPoints(addr);
							if (!m_forcedStops.Contains(PC))
							{
								AddUniqueToKnownJXXEntryPoints(PC + 2); // also look after branch if not forced not to
							}
						}
					}

					// stop at a return or a jump
					if (OpcodeInfo.IsOpcodeReturn(data) || OpcodeInfo.IsOpcodeJump(data))
					{
						keepLooking = false;
					}

					int opLen = OpcodeInfo.GetOpcodeLength(data);

					if (!m_asmLineList.ContainsKey(PC))
					{
						int[] bytes = new int[opLen];
						for (int addr = PC; addr < (PC + opLen); addr++)
						{
							m_C64RamAccess[addr].SetExecute();
							bytes[addr - PC] = m_C64Ram[addr];
						}

						m_asmLineToCodeDic.Add(PC, bytes);
						m_asmLineList.Add(PC, PC);
					}

					if (m_forcedStops.Contains(PC))
					{
						keepLooking = false;
					}

					PC += opLen;
				}
			}
			catch(Exception e)
			{
				// Any failure, such as reading operands past the end of the array, is rethrown
				// with the hex PC added.
				throw new Exception(e.Message + " while looking at PC " + PC.ToString("X4"));
			}

		}

		/// <summary>
		/// Builds one block from an entry. It runs until the next known entry, which it records as
		/// a flow-on jump, or through a branch, jump, return or forced stop; a call does not end
		/// it. Example: instructions of 2, 3 and 1 bytes from $C000 ending in a return give
		/// $C000–$C006. Returns null if any opcode on the way is unloaded.
		/// </summary>
		protected ASMFunction ParseForBlocks(int PC)
		{
			bool keepLooking = true;

			ASMFunction func = new ASMFunction();
			func.StartAddress = PC;

			bool firstPass = true;

			while (keepLooking)
			{
				int data = m_C64Ram[PC];
				if (data < 0)
				{
					keepLooking = false;
					return null;
				}

				// firstPass keeps the block's own start, itself a known entry, from ending the
				// block at once.
				if(m_knownJumpJsrEntryPoints.ContainsKey(PC) && !firstPass)
				{
					func.EndAddress = PC;
					func.AddJumpee(PC);
					keepLooking = false;
				}
				else
				{

					// check to follow any jumps (and branches)
					if (OpcodeInfo.IsOpcodeBranch(data))
					{
						int addr = OpcodeInfo.CalculateNewPCFromBranch(PC, m_C64Ram[PC + 1]);
						if (ShouldAddressBeFollowed(addr))
						{
							func.AddBranch(addr, PC);
							func.AddJumpee(addr);
							if (!m_forcedStops.Contains(PC))
							{
								func.AddJumpee(PC + 2);
							}
						}
						keepLooking = false; // exit on any branch for now - cannot follow as in same mem space
					}
					else if (OpcodeInfo.IsOpcodeJump(data))
					{
						int addr = OpcodeInfo.Calculate16BitAddress(m_C64Ram[PC + 1], m_C64Ram[PC + 2]);
						if (ShouldAddressBeFollowed(addr))
						{
							func.AddJumpee(addr);
						}

						keepLooking = false;
					}
					else if (OpcodeInfo.IsOpcodeJSR(data))
					{
						int addr = OpcodeInfo.Calculate16BitAddress(m_C64Ram[PC + 1], m_C64Ram[PC + 2]);
						if (ShouldAddressBeFollowed(addr))
						{
							func.AddCallee(addr);
						}
					}
					// if return, are turning point
					else if (OpcodeInfo.IsOpcodeReturn(data) || m_forcedStops.Contains(PC))
					{
						keepLooking = false;
					}

					int opLen = OpcodeInfo.GetOpcodeLength(data);
					PC += opLen;
					func.EndAddress = PC; // end is one past the last byte in the function
					firstPass = false;
						
				}

				
			}

			return func;
		}

		/// <summary>
		/// ReplaceNodesWithNewFunctionFrom
		/// 
		/// passed a list of two or three ASMFunctions and makes one from it 
		/// Starting at the first function, add all subfunctions 
		/// and update any jumps or calls marked as those in this group into the new one
		/// 
		/// then delete the children and link this new one to the parents
		/// </summary>
		protected ASMFunction ReplaceNodesWithNewFunctionFrom(params ASMFunction[] nodes)
		{
			// The new block takes nodes[0]'s start and parents and the highest end of all nodes;
			// EndAddress starts at -1, so any node's end replaces it.
			int startAddr = nodes[0].StartAddress;
			ASMFunction func = new ASMFunction();
			func.StartAddress = startAddr;
			// end address is calculated from the longest address
			foreach (int parent in nodes[0].GetParents())
			{
				func.AddParent(parent);
			}

			List<int> funcsToRemoves = new List<int>();
			foreach(ASMFunction n in nodes)
			{
				funcsToRemoves.Add(n.StartAddress);
				if(n.EndAddress > func.EndAddress)
				{
					func.EndAddress = n.EndAddress;
				}
			}

			// MOVING JUMPS AND CALLS INTO THIS FUNC
			// add this items jumps and calls into new func too
			foreach (ASMFunction n in nodes)
			{
				// MOVING CALL HEADER HERE
				// any cals - update their callers
				foreach (int call in n.GetCalls())
				{
					// Calls to the new start itself are skipped; other callees have this node
					// renamed to the new start in their callers.
					if (call != startAddr && m_functionTable.ContainsKey(call)) // no function where memory was not loaded
					{
						m_functionTable[call].UpdateCallerTo(n.StartAddress, startAddr);
					}
				}

				// any jumps - update parent pointer
				foreach (int jmp in n.GetJumps())
				{
					// Only jumps that leave the merged range survive, and their targets get the
					// new start in place of this node as parent; jumps between the merged nodes
					// disappear. In the loop example, B's jump to $1000 is dropped and $100A's
					// parent B becomes $1000.
					if (m_forcedStops.IndexOf(jmp) < 0)
					{
						if (jmp < startAddr || jmp >= func.EndAddress)
						{
							func.AddJumpee(jmp);
							if (m_functionTable.ContainsKey(jmp)) // no function where memory was not loaded
							{
								m_functionTable[jmp].UpdateParentTo(n.StartAddress, startAddr);
							}
						}
					}
				}

				// any callers to us add
				foreach(int caller in n.GetCallers())
				{
					func.AddCaller(caller);
				}

				// add children to new header func so can get passed back down the chain when needed
				func.AddSubFunction(n);
				func.AppendExtraString(n.ExtraString);

			}

			// The parts are removed before the result is added under nodes[0]'s start, which one
			// of them held, so the Add calls meet no duplicate key.
			foreach (int addr in funcsToRemoves)
			{
				RemoveAddrFromFunctionTableAndKnowEntryPoints(addr);
			}

			func.RemoveAllInternalParents(); // removes all parents that are now internal

			m_functionTable.Add(startAddr, func);
			m_knownJumpJsrEntryPoints.Add(startAddr, startAddr);
			return func;
		}

		protected void MarkAllFuncNotVisited()
		{
			foreach (ASMFunction func in m_functionTable.Values)
			{
				func.ClearVisitedIncChildren(); // not visited, not contiguous sequences
			}
		}

		protected void RemoveAddrFromFunctionTableAndKnowEntryPoints(int address)
		{
			m_functionTable.Remove(address);
			m_knownJumpJsrEntryPoints.Remove(address);
		}

		protected bool IsIntInArray(int a, int[] array)
		{
			for(int i=0;i<array.Length;i++)
			{
				if(array[i] == a)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Forced stops are the only addresses that are not followed.
		/// </summary>
		protected bool ShouldAddressBeFollowed(int addr)
		{
			if (m_forcedStops.IndexOf(addr) >= 0)
			{
				return false;
			}

			return true;
		}
	}
}
