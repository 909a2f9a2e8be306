namespace WindowsUI
{
	/// <summary>
	/// We have this interface because our model,  PopoverManagedModel,
	/// is in .net and we want to call it from C# so we can use WPF and WinForms files.
	/// </summary>
	public interface IPopoverManagedModel
    {
        /// <summary>
        /// Class name is returned through the ref string.
        /// </summary>
        void GetPopoverContentClassName(ref string className);
        /// <summary>
        /// Description: This function returns the arrow direction of the popover from the core's engine;
        /// Used by OpenAccountListPopover and OpenRemoteDatabasePopover.
        /// </summary>
        /// <returns> The arrow direction for the popover </returns>
        PopoverDirection GetPopoverArrowDirection();

        /// <summary>
        /// Overrides the arrow direction the engine chose.
        /// </summary>
        void SetPopoverArrowDirection(PopoverDirection direction);

		/// <summary>
		/// Returns rectangle of parent for popover to position relative to.
		/// </summary>
		void GetOwnerScreenRect(ref System.Windows.Rect rc);

		/// <summary>
		/// Returns true if Escape key should close popover
		/// </summary>
		bool EscapeToClosePopover();

        /// <summary>
        /// Returns true if Return key should conditionally close popover
        /// </summary>
        bool EnterToClosePopover();

		/// <summary>
		/// Returns true if view menu item is checked, false otherwise
		/// </summary>
		bool WillClosePopover(int id);

		/// <summary>
		/// Pseudo-observer:  has closed the popover, should notify model.
		/// </summary>
		void OnPopoverClosed();
	}
}
