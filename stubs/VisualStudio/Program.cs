// Stand-in for Visual Studio: does the host's part and no more. It loads the add-in through
// Connect.OnConnection, opens the solution in the folder given, and prints the zenneNia items of
// each context menu with their tooltips.
using System;
using System.IO;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;
using zenneNia;

namespace VisualStudio
{
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 1 || !Directory.Exists(args[0]))
			{
				Console.Error.WriteLine("usage: VisualStudio.exe SOLUTION_FOLDER");
				return 2;
			}

			VisualStudioHost host = new VisualStudioHost(args[0]);
			Array custom = new object[0];
			new Connect().OnConnection(host.DTE, ext_ConnectMode.ext_cm_Startup, host.AddIn, ref custom);
			host.DTE.Solution.Open(host.DTE.Solution.FullName);

			Console.WriteLine("Solution " + host.DTE.Solution.FullName);
			foreach (string commandBarName in new[] { "Solution", "Project", "Folder" })
			{
				foreach (CommandBarControl control in ((CommandBars)host.DTE.CommandBars)[commandBarName].Controls)
				{
					Console.WriteLine(commandBarName + " menu > " + control.Caption);
					foreach (CommandBarControl item in ((CommandBarPopup)control).Controls)
					{
						Console.WriteLine("    " + item.Caption + ": " + item.TooltipText);
					}
				}
			}
			return 0;
		}
	}
}
