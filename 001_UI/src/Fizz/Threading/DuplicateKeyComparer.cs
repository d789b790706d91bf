using System;
using System.Collections.Generic;
namespace Fizz.Threading
{
	/// <summary>
	/// Used by priority queues to prioritize events added with the same time
	/// </summary>
	public class DuplicateKeyComparer<TKey>:IComparer<TKey> where TKey : IComparable
	{
		public DuplicateKeyComparer()
		{
			// get rid of warning
		}
		
		public int Compare(TKey x, TKey y)
		{
			int result = x.CompareTo(y);
 
			// Never returns 0, so a sorted collection keeps equal keys as separate entries instead
			// of rejecting duplicates.
			if(result==0) {
				return 1;
			}
			
			return result;
		}
	}
}
