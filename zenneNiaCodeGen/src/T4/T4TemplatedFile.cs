/*
 * Collects T4 templates for one output file and writes their rendered text, joined in list order,
 * to a file under the destination folder. Callers add templates through CodeBlocks and set
 * FileName before calling GenerateFile, because the output path combines the folder with that
 * name. GenerateFile renders everything into memory first. It creates the folder and writes the
 * file only once every template renders without error.
 */
using System;
using System.Collections.Generic;
using System.Text;

using CodeSmith.Engine;
using Microsoft.VisualStudio.TextTemplating;
using zenneNia.CodeGen.Models;
using zenneNia.CodeGen.Models.zenneNia;
using System.IO;

namespace zenneNia.CodeGen.T4
{
	public class T4TemplatedFile : ITemplatedFile
	{
		private string _filename = "";
		public string FileName
		{
			get
			{
				return _filename;
			}
			set
			{
				_filename = value;
			}
		}

		private FileTypeEnum _fileType;
		public FileTypeEnum FileType
		{
			get
			{
				return _fileType;
			}
			set
			{
				_fileType = value;
			}
		}

		/// <summary>
		/// Exposed without a setter but mutable; templates added here are rendered in the order
		/// they were added.
		/// </summary>
		private List<T4Template> _codeBlocks = new List<T4Template>();
		public List<T4Template> CodeBlocks
		{
			get
			{
				return _codeBlocks;
			}
		}

		private string _projectName = string.Empty;
		public string ProjectName
		{
			get
			{
				return _projectName;
			}
		}

		private string _fullDestinationFolder;
		public string FullDestinationFolder
		{
			get
			{
				return _fullDestinationFolder;
			}
		}

		private string _relativeDestinationFolder;
		public string RelativeDestinationFolder
		{
			get
			{
				return this._relativeDestinationFolder;
			}
		}

		/// <summary>
		/// With folder C:\Out and FileName Home.cs this gives C:\Out\Home.cs; an empty FileName
		/// yields just the folder.
		/// </summary>
		public string FullDestinationFilePath
		{
			get
			{
				return Path.Combine(_fullDestinationFolder, this._filename);
			}
		}

		public T4TemplatedFile(FileTypeEnum fileType, string fullDestinationFolder, string relativeDestinationFolder, string projectName)
		{
			this.FileType = fileType;

			_fullDestinationFolder = fullDestinationFolder;
			_relativeDestinationFolder = relativeDestinationFolder;
			_projectName = projectName;
		}

		public void GenerateFile()
		{
			StringBuilder sb = new StringBuilder();

			// Don't re-generate if the file exists already.
			bool fileExists = File.Exists(this.FullDestinationFilePath);

			if (!fileExists)
			{
				for (int i = 0; i < this._codeBlocks.Count; ++i)
				{
					TemplateRunResult result = null;
					sb.Append(this._codeBlocks[i].Render(out result));
					// A run with errors aborts the whole file before anything is written, so no
					// partial output reaches disk; warnings alone do not.
					if (result.Result == RunResult.Error)
					{
						throw new Exception(string.Format("Failed to render file - {0}", this.FileName));
					}
				}

				// Write the file out
				if (!Directory.Exists(this.FullDestinationFolder))
				{
					Directory.CreateDirectory(this.FullDestinationFolder);
				}
				// False means overwrite, although this point is reached only when the file did not
				// exist.
				using (StreamWriter sw = new StreamWriter(this.FullDestinationFilePath, false))
				{
					sw.Write(sb.ToString());
					sw.Flush();
					sw.Close();
				}
			}
		}
	}
}
