using System.Collections.Generic;

namespace NewDatabaseSupport
{
		/// <summary>
		/// Event arguments for SelectionChanged events.
		/// </summary>
		public class SelectionChangedArgs
		{
			/// <summary>
			/// Gets a list of the remaining ids as parameter for this event. 
			/// </summary>
			public List<int> RemainingIds { get; private set; }

			/// <summary>
			/// Constructs a new instance.
			/// </summary>
			/// <param name="remainingIds">List of remaining ids to pass with event.</param>
			public SelectionChangedArgs(List<int> remainingIds)
			{
				// The list is stored, not copied, so later changes by the caller are visible to
				// handlers.
				this.RemainingIds = remainingIds;
			}
		}//class SelectionChangedArgs
}//namespace NewDatabaseSupport
