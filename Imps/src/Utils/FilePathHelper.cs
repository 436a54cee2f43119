/*
 * Expands %name% tokens in configured paths and makes sure a file's parent directory exists. Three
 * token names map to the executable's folder and to the common and per-user application data
 * folders; any other name is looked up as an environment variable, and an unset one expands to
 * nothing.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Imps.Utils
{
	public static class FilePathHelper
	{
        public static string AppBaseDir
        {
			get
			{
				return System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			}
		}

		public static string GetPathWithEnvVar(string path)
		{
			// Each %word% match becomes a key mapped to its expansion; the same token occurring
			// twice in path makes Dictionary.Add throw ArgumentException.
			Regex regVar = new Regex("%\\w*%");
            MatchCollection mcVars = regVar.Matches(path);
			Dictionary<string, string> dicReplaceVars = new Dictionary<string, string>();
            for (int i = 0; i < mcVars.Count; i++) {
                string cfgPattenValue = mcVars[i].Value;
                string varName = cfgPattenValue.Substring(1, cfgPattenValue.Length - 2);
				string varValue = "";
				switch (varName)
				{
					case ConfigPatternAppBaseDir:
						varValue = AppBaseDir;
						break;
					case ConfigPatternComAppData:
						varValue = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
						break;
					case ConfigPatternAppData:
						varValue = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
						break;
					default:
						varValue = System.Environment.GetEnvironmentVariable(varName);
						if (varValue == null)
						{
							varValue = "";
						}
						break;
				}
				// A trailing backslash is dropped, so a value C:\T\ before \a.txt gives
				// C:\T\a.txt.
				if (varValue.Length > 0 && varValue[varValue.Length - 1] == '\\')
				{
					varValue = varValue.Substring(0, varValue.Length - 1);
				}
				dicReplaceVars.Add(cfgPattenValue, varValue);
            }

			foreach (string oVar in dicReplaceVars.Keys)
			{
				path = path.Replace(oVar, dicReplaceVars[oVar].ToString());
			}
			// Doubled backslashes left after substitution are collapsed, except that a path
			// starting with two backslashes keeps that leading pair, so a network share prefix
			// survives.
			return path.StartsWith("\\\\") ? "\\" + path.Substring(1).Replace("\\\\", "\\") : path.Replace("\\\\", "\\");
        }
        
        public const string ConfigPatternAppBaseDir = "AppBase";
        public const string ConfigPatternComAppData = "ComAppData";
        public const string ConfigPatternAppData = "AppData";

        public static void MakeSureFilePathExists(string filePath)
		{
			if (filePath == null || filePath.Length <= 0)
			{
				return;
			}
			// idx++ tests the old index, so a path with no backslash (-1) or only one at position
			// 0 returns; otherwise idx points just past the last backslash, e.g. 8 for
			// C:\logs\a.txt, giving the directory C:\logs\.
			int idx = filePath.LastIndexOf('\\');
			if (idx++ <= 0)
			{
				return;
			}
			if (idx < filePath.Length)
			{
				filePath = filePath.Substring(0, idx);
			}
			if (!System.IO.Directory.Exists(filePath))
			{
				System.IO.Directory.CreateDirectory(filePath);
			}
		}
	}
}
