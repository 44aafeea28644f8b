/*
 * Reads the trailing digits of a file name, extension dropped, as a number, e.g. "level12.txt"
 * gives 12, and none gives 0.
 */
using System.IO;
using UnityEngine;
namespace GameCore {
	public static class FileExtension {
		public static int GetFilePostfixNumber(this string filePath) {
			var fileName = Path.GetFileNameWithoutExtension(filePath);
			var match = System.Text.RegularExpressions.Regex.Match(fileName, @"(\d*)$");
			var numberStr = match.Groups[1].ToString();
			int.TryParse(numberStr, out int number);
			return number;
		}
	}
}
