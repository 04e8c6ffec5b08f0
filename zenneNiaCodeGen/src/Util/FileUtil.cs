/*
 * Small file helpers: resolving a file path's parent folder, and writing a string to a file,
 * replacing its contents.
 */
using System.IO;

namespace zenneNia.CodeGen.Util
{
	public class FileUtil
	{
		public static string GetFolderPath(string filePath)
		{
			FileInfo fileInfo = new FileInfo(filePath);
			return fileInfo.Directory.FullName;
		}

		public static void CreateFileFromString(string fullFilePath, string fileContent)
		{
			// An empty path or empty content writes nothing and leaves any existing file
			// untouched.
			if (fullFilePath.Length > 0 && fileContent.Length > 0)
			{
				using (StreamWriter sw = new StreamWriter(fullFilePath, false))
				{
					sw.Write(fileContent);
					sw.Flush();
					sw.Close();
				}
			}
		}

	}
}
