namespace Gui
{
	/// <summary>
	/// Web views named outside the layout manager.
	/// </summary>
	public static class DefineViews
	{
		/// <summary>The alert view, where ApiConnect shows its error pages and sends them the error (setAlertInfo).</summary>
		public const int BANK = LayoutManager.PART_ALERT;
	}
}
