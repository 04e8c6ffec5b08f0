/*
 * Runs the installer's Install and then Uninstall or Rollback, sharing one state table, and checks
 * the registry and the file system afterwards.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace zenneNia.Tests
{
	public class InstallerTests
	{
		[Fact]
		public void UninstallRemovesTheAddInsFolderFromVisualStudiosLookInFolders()
		{
			string installationPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string addIns = Path.Combine(installationPath, "AddIns");
			// The installation path for the installer to read; the AddIns folder below it is the
			// entry that uninstall must remove.
			Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\zenneNia", "InstallationPath", installationPath);
			using (RegistryKey lookInFolders = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\9.0\AutomationOptions\LookInFolders"))
			{
				lookInFolders.SetValue(addIns, "");
				// A second entry that uninstall must leave in place.
				lookInFolders.SetValue("/other/AddIns", "");
			}

			zenneNiaInstaller installer = new zenneNiaInstaller();
			Hashtable state = new Hashtable();
			installer.Install(state);
			installer.Uninstall(state);

			using (RegistryKey lookInFolders = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\9.0\AutomationOptions\LookInFolders"))
			{
				Assert.Null(lookInFolders.GetValue(addIns));
				Assert.NotNull(lookInFolders.GetValue("/other/AddIns"));
			}
		}

		[Fact]
		public void RollbackDeletesTheAddInsFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			string assemblyPath = Path.Combine(folder, "zenneNia.dll");
			File.WriteAllText(assemblyPath, "");

			zenneNiaInstaller installer = new zenneNiaInstaller { Context = new InstallContext() };
			// Rollback is expected to delete the whole folder holding the assembly named here.
			installer.Context.Parameters["AssemblyPath"] = assemblyPath;
			Hashtable state = new Hashtable();
			installer.Install(state);
			installer.Rollback(state);

			Assert.False(Directory.Exists(folder));
		}
	}
}
