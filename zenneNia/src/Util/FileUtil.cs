using System.IO;

namespace zenneNia.Util
{
  public class FileUtil
      {
          /// <summary>
          /// Gets the content of a file and writes it to the generated classfile on disk
          /// </summary>
          /// <param name="fullFilePath">The full file path of the class file</param>
          /// <param name="fileContent">The file content of the class file</param>
          public static void CreateFileFromString(string fullFilePath, string fileContent)
          {
              // A null argument throws here. An empty path or empty content writes nothing and
              // leaves any existing file as it is.
              if (fullFilePath.Length > 0 && fileContent.Length > 0)
              {
                  // Passing false truncates and replaces an existing file instead of appending to
                  // it.
                  using (StreamWriter streamWriter = new StreamWriter(fullFilePath, false))
                  {
                      streamWriter.Write(fileContent);
                      streamWriter.Flush();
                      streamWriter.Close();
                  }
              }
          }
      }
}
