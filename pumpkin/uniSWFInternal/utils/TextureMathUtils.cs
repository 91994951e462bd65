/*
 * Rounds integers to powers of two; DownToPower2 builds on UpToPower2.
 */
using UnityEngine;

namespace pumpkin.uniSWFInternal.utils
{
	public class TextureMathUtils
	{
		public static int UpToPower2(int inX)
		{
			int ret = 1;
			// Inputs of 1 or less skip the loop and give 1.
			while (ret < inX)
				ret <<= 1;
			return ret;
		}
		
		public static int DownToPower2(int inX)
		{
			int ret = UpToPower2(inX);
			// For 5, 8 halves once to 4; for 0, 1 halves to 0.
			while(ret > inX)
				ret>>=1;
			return ret;
		}
	}
}
