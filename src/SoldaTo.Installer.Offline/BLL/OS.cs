using System;

namespace SoldaTo.Installer.Offline.BLL
{
    /// <summary>
    /// Facts about the operating system the installer runs on.
    /// </summary>
    public class OS
    {
        public bool Is64Bit
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        /// <summary>
        /// The 32-bit Program Files folder: ProgramFiles(x86) on a 64-bit system, ProgramFiles on a
        /// 32-bit one.
        /// </summary>
        public string PathProgramFilesx86()
        {
            string variable = this.Is64Bit ? "ProgramFiles(x86)" : "ProgramFiles";

            return Environment.GetEnvironmentVariable(variable);
        }
    }
}
