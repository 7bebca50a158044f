namespace NewDatabaseSupport
{
		/// <summary>
		/// Generates a new delegate.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="args">Arguments for the event.</param>
		public delegate void SelectedItemChangeHandler(object sender, SelectedItemChangedArgs args);

		/// <summary>
		/// Generates a new delegate.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="args">Arguments for the event.</param>
		public delegate void SelectionChangedHandler(object sender, SelectionChangedArgs args);
}//namespace NewDatabaseSupport
