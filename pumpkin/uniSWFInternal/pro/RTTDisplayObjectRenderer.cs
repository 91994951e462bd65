/*
 * Offers a static camera-to-bitmap capture call whose result is always null.
 */
using UnityEngine;

namespace pumpkin.uniSWFInternal.pro
{
	public class RTTDisplayObjectRenderer
	{
		public static Texture2D drawCameraToBitmap(Rect bounds, Camera rttCamera, Texture2D texture)
		{
			return null;
		}
	}
}
