/*
 * Collects code blocks for one output file and writes them to disk once. The constructor fixes the
 * file type, destination folders and project name. FileName and the CodeBlocks list are filled in
 * afterwards, and FullDestinationFilePath joins the full folder with FileName. GenerateFile
 * renders every block in list order, creates the folder if needed and writes the joined text. It
 * does this only when no file exists at that path, so an existing file is never overwritten.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

namespace zenneNia.CodeGen.Models
{
	public class TemplatedFile : ITemplatedFile
	{
		private global::zenneNia.CodeGen.Models.zenneNia.FileTypeEnum _fileType;
		private string _fullDestinationFolder;
		private string _relativeDestinationFolder;
		
		private List<CodeBlock> _codeBlocks = new List<CodeBlock>();
		public List<CodeBlock> CodeBlocks { get { return _codeBlocks; } }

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
		
		private string _projectName = string.Empty;
		public string ProjectName { get { return _projectName; } }

		public global::zenneNia.CodeGen.Models.zenneNia.FileTypeEnum FileType {
			get { return _fileType; }
			set { _fileType = value; }
		}

		public string FullDestinationFolder { get { return _fullDestinationFolder; } }
		public string RelativeDestinationFolder { get { return _relativeDestinationFolder; } }
		public string FullDestinationFilePath { get { return Path.Combine( _fullDestinationFolder, _filename ); } }

		public TemplatedFile( global::zenneNia.CodeGen.Models.zenneNia.FileTypeEnum fileType, string fullDestinationFolder, string relativeDestinationFolder, string projectName )
		{
			FileType = fileType;
			_fullDestinationFolder = fullDestinationFolder;
			_relativeDestinationFolder = relativeDestinationFolder;
			_projectName = projectName;
		}

		public void GenerateFile()
		{
			StringBuilder renderResult = new StringBuilder();

			bool fileDoesNotExist = !File.Exists( FullDestinationFilePath );
			if ( fileDoesNotExist )
			{
				for ( int i = 0; i < _codeBlocks.Count; i++ )
				{
					renderResult.Append( _codeBlocks[ i ].Render() );
				}

				if ( !Directory.Exists( FullDestinationFolder ) )
				{
					Directory.CreateDirectory( FullDestinationFolder );

				}

				// false opens the file in overwrite mode, though this branch only runs when there
				// is no file yet. An empty CodeBlocks list still creates an empty file.
				using ( StreamWriter tw = new StreamWriter( FullDestinationFilePath, false ) )
				{
					tw.Write( renderResult.ToString() );
					tw.Flush();
					tw.Close();
				}
			}
		}
	}
}
