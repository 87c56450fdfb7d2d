/*
 * Keeps one static flag, shared by all callers, that SwapVariables sets and IsSwapped reads.
 */
using xFunc.Maths;

namespace xFunc.Maths.Renderer
{
	public static class RenderOptions
	{
		/// <summary>
		/// Starts false, so IsSwapped returns false until SwapVariables(true) runs.
		/// </summary>
		private static bool swap = false;
		public static void SwapVariables(bool swapped)
		{
			swap = swapped;
		}
		public static bool IsSwapped()
		{
			return swap;
		}
	}
}
