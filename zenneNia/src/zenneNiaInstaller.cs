using System;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;
using zenneNia.CodeGen.Util;
using System.IO;

namespace zenneNia
{
    /// <summary>
    /// Sets up some required stuff on the system for the add in to work
    /// </summary>
    [System.ComponentModel.RunInstallerAttribute(true)]
    public class zenneNiaInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components = null;

        public zenneNiaInstaller()
            : base()
        {
            //This call is required by the Windows Installer designer.
            InitializeComponent();
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            try
            {
                // Base rollback runs first, and any exception from it or from the folder cleanup
                // is logged and not rethrown.
                base.Rollback(savedState);

                //Delete the add in folder
                string assemblyPath = Context.Parameters["AssemblyPath"];
                // The folder is everything before the last backslash of AssemblyPath, e.g.
                // "C:\X\AddIns\a.dll" gives "C:\X\AddIns".
                string directoryPath = assemblyPath.Substring(0, assemblyPath.LastIndexOf(Path.DirectorySeparatorChar));

                if (Directory.Exists(directoryPath))
                {
                    // A recursive delete removes the whole folder and everything in it, not only
                    // the assembly.
                    Directory.Delete(directoryPath, true);
                }
            }
            catch (Exception ex)
            {
                LogUtil.EventLogMessage("Exception in Rollback: " + ex.Message);
            }
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            // Base uninstall runs outside the try, so its exceptions propagate, while failures in
            // the registry cleanup below are only logged.
            base.Uninstall(savedState);

            try
            {
                //Get installation path and the Add Ins folder
                string installationPath = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\zenneNia", "InstallationPath", string.Empty).ToString();
                string customAddInLocation = Path.Combine(installationPath, "AddIns");

                //Delete the registry value to the folder
                using (RegistryKey settings = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\9.0\AutomationOptions\LookInFolders", true))
                {
                    // The value name is the full add-ins folder path, so it must match
                    // installationPath plus "AddIns" character for character.
                    settings.DeleteValue(customAddInLocation);
                }
            }
            catch (Exception ex)
            {
                LogUtil.EventLogMessage("Exception in Uninstall: " + ex.Message);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

    }
}
