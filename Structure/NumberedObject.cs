/*
 * Pairs an arbitrary object with an integer sort number that starts at 0.
 */
using System;

namespace Structure
{
	[Serializable ()]
	public class NumberedObject
	{
		public int SortNo = 0;
		public object Content = null;
	}
}
