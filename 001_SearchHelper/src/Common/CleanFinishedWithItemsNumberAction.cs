namespace Common
{
	/// <summary>
	/// Raised when a clean ends: what was removed, and whether the size limit or a failed delete stopped some items.
	/// </summary>
	public delegate void CleanFinishedWithItemsNumberAction(long cleanedSize, int cleanedCount, bool trashesBreached, bool deleteBreached);
}
