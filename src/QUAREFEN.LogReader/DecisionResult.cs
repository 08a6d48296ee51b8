/*
 * Base result of every decision step; only subclasses can set Success.
 */
namespace QUAREFEN.LogReader
{
	public class DecisionResult
	{
		public bool Success { get; protected set; }
	}
}
