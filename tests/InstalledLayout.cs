using System;
using System.IO;

namespace ObdaNia.Tests
{
    /// <summary>
    /// Lays out, in a folder of its own, what the viewer's setup installs: version.ini under
    /// LocalApplicationData and the versioned viewer folder under ProgramFiles(x86). The code's
    /// backslash paths reach it through MONO_IOMAP=all.
    /// </summary>
    public sealed class InstalledLayout : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "layout-" + Guid.NewGuid().ToString("N"));
        public string UserMiv { get { return Path.Combine(Root, "local", "Selvatia.3", "Miv"); } }
        public string ProgramMiv { get { return Path.Combine(Root, "pf", "Selvatia.3", "Miv"); } }

        public InstalledLayout(string versionIni)
        {
            Directory.CreateDirectory(UserMiv);
            Directory.CreateDirectory(ProgramMiv);
            // Some readers spell the folder MIV; the file system here minds the case.
            StandIn.Run("ln", "-s Miv \"" + Path.Combine(Root, "local", "Selvatia.3", "MIV") + "\"");
            StandIn.Run("ln", "-s Miv \"" + Path.Combine(Root, "pf", "Selvatia.3", "MIV") + "\"");
            File.WriteAllText(Path.Combine(UserMiv, "version.ini"), versionIni);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(Root, "pf"));
        }

        /// <summary>Puts a file into the versioned viewer folder, copied from source or empty.</summary>
        public string Install(string version, string name, string source = null)
        {
            string dir = Path.Combine(ProgramMiv, version);
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name);
            if (source != null) File.Copy(source, file, true); else File.WriteAllText(file, "");
            return file;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
