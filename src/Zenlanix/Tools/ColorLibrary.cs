/*
 * Asset holding an editable list of colors, HDR allowed; Initialize stores the caller's list
 * object itself, and GetColors returns that same list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenlanix.Tools
{
	[CreateAssetMenu(fileName = "ColorLibrary-", menuName = "Zenlanix/Tools/ColorLibrary")]
	public class ColorLibrary : ScriptableObject
	{
		[SerializeField, ColorUsage(true)]
		List<Color> colors = new List<Color>();

		public void Initialize(List<Color> presetColors)
		{
			colors = presetColors;
		}

		public List<Color> GetColors()
		{
			return colors;
		}
	}
}
