// Stands in for the engines' screenshots: nothing is drawn, so a screenshot is a blank image (one white pixel, PNG).
using System;

namespace Common.BimEngine
{
	internal static class BlankImage
	{
		internal static byte[] Png() => Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC");
	}
}
