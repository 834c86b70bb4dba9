// Stand-in for the NBidi library, which no registry serves: hands the reordering on to ICU through icu.net.
using Icu;

namespace NBidi {
	public static class NBidi {
		/// <summary>
		/// Reorders text from the order it is stored in to the order it is shown in, left to right.
		/// </summary>
		public static string LogicalToVisual(string text) {
			using (var bidi = new BiDi()) {
				bidi.SetPara(text, BiDi.DEFAULT_LTR, null);
				return bidi.GetReordered(BiDi.CallReorderingOptions.DO_MIRRORING);
			}
		}
	}
}
