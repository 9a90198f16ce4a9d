/*
 * On Awake, shows the application version prefixed with "v" in the TMP text on the same object.
 */
using TMPro;
using UnityEngine;

namespace Zenlanix.Tools
{
	[RequireComponent(typeof(TMP_Text))]
	public class VersionComponent : MonoBehaviour
	{
		TMP_Text versionText;

		void Awake()
		{
			versionText = GetComponent<TMP_Text>();
			versionText.text = "v" + Application.version;
		}
	}
}
