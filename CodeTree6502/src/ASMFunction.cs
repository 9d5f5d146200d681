/*
 * Holds one node of a control-flow graph over 6502 code: a block covering StartAddress up to but
 * not including EndAddress, with sets of the addresses it calls, jumps or flows to, and branches
 * to, and of the addresses that reach it. Each set is a SortedList whose key and value are the
 * same address, so every Add method ignores duplicates and every Get method returns keys in
 * ascending order. Tree fills these sets while parsing and linking, then replaces groups of nodes
 * with a new node that keeps the originals as sub-functions.
 */
using System;
using System.Collections.Generic;

namespace CodeTree6502
{
	/// <summary>
	/// Kind of node that Tree sets when it merges nodes; a block made straight from parsing stays
	/// Unknown.
	/// </summary>
	public enum ESubFunctionType
	{
		Unknown,
		Run,
		IfBlock,
		IfElseBlock,
		Loop,
		FuncGroup,
	}

	public class ASMFunction
	{
		/// <summary>
		/// Both addresses are -1 until set, and the range is half-open: every inside/outside test
		/// below checks address &lt; StartAddress or address &gt;= EndAddress.
		/// </summary>
		public int StartAddress { get; set; }
		public int EndAddress { get; set; }

		public bool Visited { get; set; } // for merging runs after creating directly
		public string ExtraString { get; set; } // extra debug string for merging runs

		public ESubFunctionType FuncType { get; set; } 

		private SortedList<int,int> m_calls; // functions CALLed by us
		private SortedList<int, int> m_jumps; // functions JMPed by us

		private SortedList<int, int> m_callers; // functions that CALLED us
		private SortedList<int, int> m_parents; // functions that JMPED or flow-on to us	

		/// <summary>
		/// Filled only through AddExitPoint and read by IsAddressAnExitPoint and the summary.
		/// </summary>
		private SortedList<int, int> m_exitPoints;

		private SortedList<int, int> m_branches; // functions branched to
		/// <summary>
		/// Each pair is stored as {source, target}, the reverse of AddBranch's argument order, and
		/// duplicates are found by a linear scan.
		/// </summary>
		private List<int[]> m_branchPairs; // source and target of each branch

		private List<ASMFunction> m_subFunctions; // sub functions of this (RUNs) OR flow through functions of this main!


		public ASMFunction()
		{
			m_calls = new SortedList<int, int>(8);
			m_jumps = new SortedList<int, int>(8);
			m_callers = new SortedList<int, int>(8);
			m_parents = new SortedList<int, int>(8);

			m_exitPoints = new SortedList<int, int>(8);

			m_branches = new SortedList<int, int>(8);
			m_branchPairs = new List<int[]>(8);

			m_subFunctions = new List<ASMFunction>(8);

			StartAddress = -1;
			EndAddress = -1;

			Visited = false;
			ExtraString = "";

			FuncType = ESubFunctionType.Unknown;
		}

		public void AddCallee(int address)
		{
			if (!m_calls.ContainsKey(address))
			{
				m_calls.Add(address, address);
			}
		}

		public void AddCaller(int address)
		{
			if (!m_callers.ContainsKey(address))
			{
				m_callers.Add(address, address);
			}
		}

		public void AddParent(int address)
		{
			if (!m_parents.ContainsKey(address))
			{
				m_parents.Add(address, address);
			}
		}

		public void AddExitPoint(int address)
		{
			if (!m_exitPoints.ContainsKey(address))
			{
				m_exitPoints.Add(address, address);
			}
		}

		public void AddBranch(int target, int source)
		{
			if (!m_branches.ContainsKey(target))
			{
				m_branches.Add(target, target);
			}
			if (!m_branchPairs.Exists(pair => pair[0] == source && pair[1] == target))
			{
				m_branchPairs.Add(new int[2] { source, target });
			}
		}

		/// <summary>
		/// Copying the part's calls and branch pairs lets the merged node answer GetCalls and
		/// GetBranchPairs for all its parts; jumps, callers and parents are not copied here,
		/// because Tree's merge rebuilds those with range checks.
		/// </summary>
		public void AddSubFunction(ASMFunction func)
		{
			if (m_subFunctions.IndexOf(func) < 0)
			{
				m_subFunctions.Add(func);
				
				// add all their calls to us
				foreach (int key in func.m_calls.Keys)
				{
					AddCallee(key);
				}

				foreach(int[] set in func.m_branchPairs)
				{
					AddBranch(set[1], set[0]);
				}
			}
		}

		public void AddJumpee(int address)
		{
			if (!m_jumps.ContainsKey(address))
			{
				m_jumps.Add(address, address);
			}
		}

		public ASMFunction[] GetSubFunctions()
		{
			return m_subFunctions.ToArray();
		}

		public int[] GetBranches()
		{
			int[] values = new int[m_branches.Count];
			m_branches.Keys.CopyTo(values, 0);
			return values;
		}

		public int[][] GetBranchPairs()
		{
			return m_branchPairs.ToArray();
		}

		public int[] GetCalls()
		{
			int[] values = new int[m_calls.Count];
			m_calls.Keys.CopyTo(values, 0);
			return values;

		}

		public int[] GetCallers()
		{
			int[] values = new int[m_callers.Count];
			m_callers.Keys.CopyTo(values, 0);
			return values;
		}

		public int[] GetJumps()
		{
			int[] values = new int[m_jumps.Count];
			m_jumps.Keys.CopyTo(values, 0);
			return values;
		}

		public int[] GetParents()
		{
			int[] values = new int[m_parents.Count];
			m_parents.Keys.CopyTo(values, 0);
			return values;
		}

		public int GetNumParents()
		{
			return m_parents.Count;
		}

		/// <summary>
		/// A flow-on into the block that starts at EndAddress counts as external, while a branch
		/// back inside the block does not.
		/// </summary>
		public int GetNumberOfExternalJumps()
		{
			int num = 0;
			foreach(int address in m_jumps.Keys)
			{
				if (address < StartAddress | address >= EndAddress)
				{
					num++;
				}
			}
			return num;
		}

		/// <summary>
		/// Keys are sorted, so this is the lowest external jump, or -1 when there is none; two
		/// nodes with no external jump therefore compare equal here.
		/// </summary>
		public int GetFirstExternalJump()
		{
			foreach (int address in m_jumps.Keys)
			{
				if (address < StartAddress | address >= EndAddress)
				{
					return address;
				}
			}
			return -1;
		}

		public bool IsAddressAnExitPoint(int address)
		{
			return m_exitPoints.ContainsKey(address);
		}

		public bool IsAddressOutsideFunc(int address)
		{
			if (address < StartAddress | address >= EndAddress)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only for a node reached from exactly one place and never called, the shape through
		/// which a chain of runs can be extended backwards.
		/// </summary>
		public bool ShouldCheckParentForMerge()
		{
			if (m_parents.Count == 1 && m_callers.Count == 0)
			{
				return true;
			}
			return false;
		}

		public bool HasZeroCallers()
		{
			return (m_callers.Count == 0) ? true : false;
		}

		public bool HasZeroOrOneParent()
		{
			return (m_parents.Count <= 1) ? true : false;
		}

		/// <summary>
		/// Counts all jumps, internal ones too, unlike GetNumberOfExternalJumps.
		/// </summary>
		public bool HasASingleChild()
		{
			return (m_jumps.Count == 1) ? true : false;
		}

		/// <summary>
		/// A node with no parents and no callers is a root; Tree groups its direct successors under
		/// it.
		/// </summary>
		public bool IsParentHead()
		{
			return (m_parents.Count == 0 && m_callers.Count == 0) ? true : false;
		}

		public void ClearVisitedIncChildren()
		{
			Visited = false;
			foreach(ASMFunction child in m_subFunctions)
			{
				child.ClearVisitedIncChildren();
			}
		}

		/// <summary>
		/// Addresses use four hex digits; an unset -1 prints as FFFFFFFF, because X formats the
		/// two's-complement value.
		/// </summary>
		public string MakeASummery()
		{
			string str = string.Format("Function Start at {0:X4} and ends at {1:X4} and calls [", StartAddress, EndAddress);
			foreach (int c in m_calls.Keys)
			{
				str += string.Format("{0:X4} ", c);
			}

			str += "] jumps [";
			foreach (int c in m_jumps.Keys)
			{
				str += string.Format("{0:X4} ", c);
			}

			str += "] callers [";
			foreach (int c in m_callers.Keys)
			{
				str += string.Format("{0:X4} ", c);
			}

			str += "] parents [";
			foreach (int c in m_parents.Keys)
			{
				str += string.Format("{0:X4} ", c);
			}

			str += "] exits [";
			foreach(int c in m_exitPoints.Keys)
			{
				str += string.Format("{0:X4} ", c);
			}

			str += "] subs [";
			foreach(ASMFunction c in m_subFunctions)
			{
				str += string.Format("{0:X4} ", c.StartAddress);
			}

			str += "] function type " + FuncType.ToString();
			return str;
		}

		public void AppendExtraString(string extra)
		{
			ExtraString += Environment.NewLine + extra;
		}

		/// <summary>
		/// Renames a parent after that parent has been merged. When newAddr is already a parent,
		/// only oldAddr is removed, so merged predecessors collapse into one entry: parents {$2000,
		/// $2004} renamed $2004 to $2000 become {$2000}. If oldAddr is absent, newAddr is still
		/// added.
		/// </summary>
		public void UpdateParentTo(int oldAddr, int newAddr)
		{
			if (oldAddr != newAddr)
			{
				if (m_parents.ContainsKey(newAddr))
				{
					m_parents.Remove(oldAddr);
				}
				else
				{
					m_parents.Remove(oldAddr);
					m_parents.Add(newAddr, newAddr);
				}
			}
		}

		/// <summary>
		/// Same renaming rule as UpdateParentTo, applied to callers.
		/// </summary>
		public void UpdateCallerTo(int oldAddr, int newAddr)
		{
			if (oldAddr != newAddr)
			{
				if (m_callers.ContainsKey(newAddr))
				{
					m_callers.Remove(oldAddr);
				}
				else
				{
					m_callers.Remove(oldAddr);
					m_callers.Add(newAddr, newAddr);
				}
			}
		}

		public bool RemoveJump(int address)
		{
			if (m_jumps.ContainsKey(address))
			{
				m_jumps.Remove(address);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Drops parents that now lie inside this node's range, such as a loop body that jumped
		/// back to the head; the keys are gathered first because a SortedList cannot be changed
		/// while its keys are being enumerated.
		/// </summary>
		public void RemoveAllInternalParents()
		{
			List<int> removeList = new List<int>(m_parents.Count);
			foreach (int p in m_parents.Keys)
			{
				if (!IsAddressOutsideFunc(p))
				{
					removeList.Add(p);
				}
			}

			foreach(int r in removeList)
			{
				m_parents.Remove(r);
			}
		}
	}
}
