/*
 * Provides stateless helpers for UI visibility, conversion between vector lists, numeric string
 * handling, hierarchy traversal and null diagnostics, plus an empty ReadOnlyAttribute marker. The
 * only shared state is the default scale vector. Null diagnostics come in two forms.
 * CheckForSerializeFieldNulls reflects over a MonoBehaviour's fields and only logs.
 * HandleNullChecks and HandleNullChecksArray share NullCheck, which logs each null index and then
 * throws once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Zenlanix.EventSystem;
using Zenlanix.Tools;
using UnityEngine;
using UnityEngine.UI;
using Logger = Zenlanix.Tools.Logger;

namespace Zenlanix.Extensions
{
	public class ReadOnlyAttribute : PropertyAttribute { }
	public static class ExtensionMethods
	{
		private static Vector3 defaultScale = new Vector3(1, 1, 1);

		/// <summary>
		/// Performs a culture-aware substring test, so passing CompareOptions.IgnoreCase finds
		/// "ABC" in "xabcx". An empty value matches at index 0 and so returns true.
		/// </summary>
		public static bool Contains(this string source, string value, CompareOptions options, CultureInfo culture)
		{

			return culture.CompareInfo.IndexOf(source, value, options) >= 0;
		}

		/// <summary>
		/// Alpha, raycast blocking and interactability change together, so a hidden group is
		/// invisible and also cannot receive clicks or focus.
		/// </summary>
		public static void SetVisibility(this CanvasGroup canvasGroup, bool isVisible)
		{
			if (isVisible)
			{
				canvasGroup.alpha = 1;
				canvasGroup.blocksRaycasts = true;
				canvasGroup.interactable = true;
			}
			else
			{
				canvasGroup.alpha = 0;
				canvasGroup.blocksRaycasts = false;
				canvasGroup.interactable = false;
			}
		}

		public static void SetVisibility(this Canvas canvas, bool isVisible)
		{
			canvas.enabled = isVisible;
		}

		public static void SetDefaultScale(this Transform transform)
		{
			transform.localScale = defaultScale;
		}

		/// <summary>
		/// A null list gives back null rather than an empty list. Each element goes through the
		/// cast between SerializableVector3 and Vector3; the reverse helper below follows the same
		/// rule.
		/// </summary>
		public static List<Vector3> ToVector3(this List<SerializableVector3> list)
		{
			if (list == null)
			{
				return null;
			}

			return list.Select(vector => (Vector3)vector).ToList();
		}

		public static List<SerializableVector3> ToSerizableVector3(this List<Vector3> list)
		{
			if (list == null)
			{
				return null;
			}
			return list.Select(vector => (SerializableVector3)vector).ToList();
		}

		/// <summary>
		/// A field is checked only when the caller's file name equals
		/// field.DeclaringType.Name. A destroyed Unity object whose ToString returns "null"
		/// also counts as unassigned.
		/// </summary>
		public static void CheckForSerializeFieldNulls(this MonoBehaviour obj, bool serializedOnly = true, [CallerFilePath] string callerPath = "")
		{
			// Strips the project data path to shorten the logged path; only the file-name part is
			// compared below.
			callerPath = callerPath.Replace(Application.dataPath, "");

			FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
			List<FieldInfo> allFields = fields.ToList();
			// With serializedOnly set, only fields marked [SerializeField] are kept, so public
			// fields without the attribute are not checked.
			if (serializedOnly) allFields = fields.Where(f => f.GetCustomAttribute<SerializeField>() != null).ToList();

			foreach (FieldInfo field in allFields)
			{
				// Limits the check to fields declared by the class whose name matches the calling
				// file, so fields inherited from base classes are skipped.
				if (Path.GetFileNameWithoutExtension(callerPath).Equals(field.DeclaringType.Name))
				{
					// When serializedOnly is false, private fields are skipped and public,
					// protected and internal ones are checked.
					if (serializedOnly || field.IsPrivate == false)
					{
						if (field.GetValue(obj) == null || field.GetValue(obj).ToString() == "null")
						{

							Logger.LogError($"<color=orange><b>[{callerPath}] FIELD NOT ASSIGNED: <color=white><i>{field.Name}</i></color></b></color>", Logger.LogPrefixEnum.NONE);
						}
					}
				}
			}
		}

		public static void HandleNullChecks(params UnityEngine.Object[] toCheckObjects)
		{
			NullCheck(toCheckObjects);
		}

		public static void HandleNullChecksArray(IEnumerable<UnityEngine.Object> toCheckObjects)
		{
			NullCheck(toCheckObjects);
		}

		/// <summary>
		/// Checks every element and logs each null index before throwing a single exception. For
		/// example, nulls at 1 and 3 produce two log lines and then one throw.
		/// </summary>
		private static void NullCheck(IEnumerable<UnityEngine.Object> toCheckObjects)
		{
			bool containsNullValue = false;

			for (int i = 0; i < toCheckObjects.Count(); i++)
			{
				if (toCheckObjects.ElementAt(i) == null)
				{
					containsNullValue = true;
					Logger.LogError($"This object is null at this index: {i}", Logger.LogPrefixEnum.NONE);
				}
			}

			if (containsNullValue)
			{
				throw new NullReferenceException("HandleNullChecks found a null Unity object(s).");
			}
		}

		public static float ConvertStringToFloat(string value)
		{
			// Parses with the current culture; any failure, including null or empty input, yields
			// 0.
			return float.TryParse(value, out float convertedValue) ? convertedValue : 0;
		}

		public static string ConvertNumericValueToString(float value)
		{
			string convertedString = null;

			try
			{
				convertedString = value.ToString();
			}
			catch (Exception e)
			{
				Logger.LogError($"Exception caught converting FLOAT to STRING: {e.ToString()}", Logger.LogPrefixEnum.NONE);
			}

			return convertedString;
		}

		/// <summary>
		/// Removes every character other than digits and dots, wherever it appears, so "12.5 mph"
		/// becomes "12.5". Null input makes Regex.Replace throw, which is logged, and the method
		/// returns null.
		/// </summary>
		public static string IsolateNumericValueFrontString(string value)
		{
			string numericValueString = null;

			try
			{
				numericValueString = Regex.Replace(value, "[^0-9.]", "");

			}
			catch (Exception e)
			{
				Logger.LogError($"Exception caught isolating numerical string value: {e.ToString()}", Logger.LogPrefixEnum.NONE);
			}

			return numericValueString;
		}

		public static string AppendSuffix(string value, string suffix, bool addSpace)
		{
			if (addSpace) return $"{value} {suffix}";
			else return $"{value}{suffix}";
		}

		/// <summary>
		/// Walks the hierarchy depth-first in pre-order and excludes root. A root with children A
		/// (which has child A1) and B gives [A, A1, B].
		/// </summary>
		public static List<Transform> GetAllChildren(Transform root)
		{
			var transforms = new List<Transform>();
			for (int i = 0; i < root.childCount; i++)
			{
				var child = root.GetChild(i);
				transforms.Add(child);
				if (child.childCount > 0)
				{
					transforms.AddRange(GetAllChildren(child));
				}
			}

			return transforms;
		}
	}
}
