/*
 * Finds a running LineShaft process or starts one, then creates its COM interface and advises an
 * EventSink on it, so XML the server sends comes back through NotifyAPI into HandleOnInvokeAPI.
 * Outgoing XML goes through InvokeAPI, and a COM failure that shows the server is gone closes
 * every viewer process and becomes a LineShaftNotRunningException. When the process exits
 * unexpectedly, viewers are killed and the process and sink fields are cleared. Dispose unhooks
 * the exit handler, unadvises the sink and releases both COM references. The version.ini lookup
 * resolves the viewer folder for this wrapper's server.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using LineShaftLib;
using System.Diagnostics;

namespace LineShaftWrapper
{

public class LineShaftWrapper : ILineShaftWrapperAPI
{
  /// <summary>
  /// Compared case-sensitively with each running process name plus ".exe" to find an existing
  /// instance, and also the file looked for beside this assembly.
  /// </summary>
  private string m_LSExecutable = "LineShaft.exe";
  /// <summary>
  /// Picks the "[SERVER name]" section read from version.ini.
  /// </summary>
  private string m_Server;
  private Process m_LSproc;
  private LineShaftInterface m_pLS;
  private ILineShaftInterface m_pILS;
  private EventSink m_eventSink;
  /// <summary>
  /// Set before anything is released, so LSproc_Exited ignores an exit that happens during
  /// disposal.
  /// </summary>
  private bool m_bDisposed;

  public LineShaftWrapper(string server)
  {
    bool ret = false;
    try {
      m_Server = server;
      m_eventSink = null;
      ret = LaunchLineShaft();
      if (ret) {
        System.Diagnostics.Trace.Write("Launched Lineshaft Successfully");
      }
      m_bDisposed = false;
    } catch(Exception ex) {
      System.Diagnostics.Trace.WriteLine(ex.ToString());
      throw;
    }
    // A false result means the process or a COM interface is missing, so no half-built wrapper is
    // handed back.
    if (!ret) {
      throw new Exception("Unable to launch lineshaft/create LineShaftInterface");
    }
  }

  protected void Dispose(bool disposing)
  {
    // The Exited handler is removed before the Process is disposed, and the sink is unadvised
    // while its wrapper reference still works; any exception is traced and swallowed so Dispose
    // does not throw.
    if (disposing == true) {
      try {
	m_bDisposed = true;
	if (m_LSproc != null) {
	  m_LSproc.Exited -= new EventHandler(LSproc_Exited);
	  m_LSproc.Dispose();
	  m_LSproc = null;
	}
	if (m_eventSink != null) {
	  m_eventSink.Dispose();
	}
	DisposeComObject(m_pILS);
	m_pILS = null;
	DisposeComObject(m_pLS);
	m_pLS = null;
	m_eventSink = null;      
      } catch(Exception ex) {
	System.Diagnostics.Trace.WriteLine("Exception in LineShaftWrapper:Dispose: " + ex.ToString());
      }
    }
  }

  public override void Dispose()
  {
    // Do not change this code. Put cleanup code in
    //   Dispose(bool disposing) above.
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  public void DisposeComObject(object obj)
  {
    // The returned count is traced only when LS_DISPOSE_LOG parses to a positive integer: "1"
    // logs, while "0" or "yes" does not.
    int refCounter = Marshal.FinalReleaseComObject(obj);
    int logRefCount = 0;
    if (Int32.TryParse(System.Environment.GetEnvironmentVariable("LS_DISPOSE_LOG"), out logRefCount) && (logRefCount > 0)) {
      System.Diagnostics.Trace.WriteLine("\nDisposeComObject Obj : " + obj.ToString() + " RefCount : " + refCounter.ToString());
    }
  }
  
  public override void InvokeAPI(string xml)
  {
    // With no interface the call is silently dropped; cast and COM errors go to
    // HandleComException, which always throws.
    try {
      if (m_pILS != null) m_pILS.InvokeAPI(xml);
    } catch (Exception ex) {
      if ((ex is InvalidCastException) || (ex is COMException)) {
	HandleComException(ex);
      }
      else {
	throw ex;
      }
    }
  }
  
  public void KillAllViewers()
  {
    // GetProcessesByName expects names without ".exe", so the extension is stripped; the release
    // and debug viewer builds are both closed.
    Process[] viewers = Process.GetProcessesByName (System.IO.Path.GetFileNameWithoutExtension(Constants.VIEWER_EXE));
    // A viewer that has exited since it was listed, or that this user may not end, is left alone.
    foreach (Process viewer in viewers) {
      try { viewer.Kill (); } catch (InvalidOperationException) { } catch (System.ComponentModel.Win32Exception) { }
    }
    viewers = Process.GetProcessesByName (System.IO.Path.GetFileNameWithoutExtension(Constants.VIEWER_DEB_EXE));
    foreach (Process viewer in viewers) {
      try { viewer.Kill (); } catch (InvalidOperationException) { } catch (System.ComponentModel.Win32Exception) { }
    }
  }

  public void HandleComException(Exception ex)
  {    
    // The RPC failure's HRESULT, or its text, identifies a dead server; viewers are closed because
    // they cannot work without it.
    if (ex.HResult == Constants.RPC_S_SERVER_UNAVAILABLE || ex.Message.Contains(Constants.LS_UNAVAILABLE)) {
      KillAllViewers();
      throw new LineShaftNotRunningException(ex.ToString());
    }
    else {
      throw ex;
    }
  }
  
  public static string ProgramFilesDir()
  {
    // This variable is defined on 64-bit Windows, so the 32-bit Program Files folder is preferred;
    // elsewhere the plain Program Files folder is used.
    string res = System.Environment.GetEnvironmentVariable ("ProgramFiles(x86)");
    if (res == null) {
      res = System.Environment.GetFolderPath (System.Environment.SpecialFolder.ProgramFiles);
    }
    return res;
  }
  
  public static string GetVersionIniPath()
  {

    string basePath;
    // Make sure the OS version is Vista or higher
    if (System.Environment.OSVersion.Version.Major >= 6)
    {
      // Major version 6 and above keep version.ini under local application data; older systems
      // keep it under Program Files.
      basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
    }
    else
    {
      basePath = ProgramFilesDir();
    }

    string pMivPath = basePath + "\\Selvatia.3\\Miv";
    string pathVersionIni = pMivPath + "\\" + "version.ini";

    return pathVersionIni;
  }

  protected void FindViewerFolder(ref string viewerFolder)
  {
    string pathVersionIni = GetVersionIniPath();
    // viewerFolder is left unchanged when the file is missing, the section is absent or no usable
    // MIV line exists, and every read error is swallowed; the result is traced either way.
    try {
      //----------------- Test for existence / read the version.ini file
      using (StreamReader sr = new StreamReader(pathVersionIni))
      {
        string line;
        bool foundSection = false;
        string section = "[SERVER " + m_Server + "]";
        while ((line = sr.ReadLine()) != null)
        {
          if (line.Trim().StartsWith(section))
          {
            foundSection = true;
            break;
          }
        }
        if (foundSection == true)
        {
          string path = "";
          while ((line = sr.ReadLine()) != null)
          {
            // The next section header ends the search, and the first line starting with "MIV" ends
            // it too, even with no '='.
            if (line.Trim().StartsWith("["))
              break;

            if (line.Trim().StartsWith("MIV"))
            {
              int pos = line.IndexOf('=');
              // Everything after the first '=', trimmed, becomes a subfolder of the viewer install folder.
              if (pos > 0)
	      {
                path = line.Substring(pos + 1).Trim();
	      }
	      break;
            }
          }
          if (path.Length > 0)
          {
            string MivProgramfilesPath = ProgramFilesDir() + "\\Selvatia.3\\MIV";
            // For example "MIV = 3.2" yields path "3.2" and a folder of Program
            // Files\Selvatia.3\MIV\3.2.
            viewerFolder = MivProgramfilesPath + "\\" + path;
          }
        }
      }
    } catch(Exception) {
    } finally {
      System.Diagnostics.Trace.Write("Find Viewer Folder: ");
      System.Diagnostics.Trace.WriteLine(viewerFolder);
    }
  }
  
  public void NotifyAPI(string xml)
  {
    HandleOnInvokeAPI(xml);
  }

  // event handler to deal with the line shaft process terminating unexpectedly
  void LSproc_Exited(object sender, EventArgs e)
  {
    // The COM fields are kept here and are released only by Dispose.
    if(m_bDisposed != true)
    {
      KillAllViewers();
      m_eventSink = null;
      m_LSproc = null;
    }
  }

  void OverrideLSExePath(ref string lsExePath)
  {
    // Only the machine-level variable is read, and a non-empty value replaces the whole path.
    string overrideValue = System.Environment.GetEnvironmentVariable("LSWRAPPER_OVERRIDE_PATH", EnvironmentVariableTarget.Machine);
    if((overrideValue != null) && (overrideValue.Length > 0))
    {
      lsExePath = overrideValue;
    }
  }
  
  public bool LaunchLineShaft()
  {
    bool ret = false;

    // When m_LSproc is already set, creation is skipped, and because both COM fields were just
    // cleared, the result is false.
    m_pILS = null;
    m_pLS = null;

    if(m_LSproc == null)
    {
      #region LaunchLineShaft
      string lineShaftPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string lsExePath = Path.Combine(lineShaftPath, m_LSExecutable);
      OverrideLSExePath(ref lsExePath);

      System.Diagnostics.Trace.WriteLine("Launching " + lsExePath);

      // Forward slashes, for example from the override value, become backslashes before the path
      // is started.
      lsExePath = lsExePath.Replace('/', '\\');

      Process[] AllProcs = Process.GetProcesses();
      var count = AllProcs.Length;
      for(var i = 0; i < count; i++)
      {
        var currentProc = AllProcs[i];
        string processExeName = currentProc.ProcessName + ".exe";
        if(m_LSExecutable == processExeName)
        {
          // If the line shaft executable is running, connect to it.
          System.Diagnostics.Trace.WriteLine("Connecting to existing LS Instance");
          try
          {
            // HasExited can throw for a process this user may not query; the catch then clears
            // m_LSproc so a new instance is started.
            if(currentProc.HasExited)
            {
              // don't try connecting
              // proceed with creating a new line shaft instance.
              System.Diagnostics.Trace.WriteLine("LaunchLineShaft: Existing LS Instance exited..");
              break;
            }
            m_LSproc = currentProc;
            m_LSproc.EnableRaisingEvents = true;
          }
          catch(Exception e)
          {
            System.Diagnostics.Trace.WriteLine("Connecting to existing LS Instance Failed: " + e.Message);
            m_LSproc = null;
          }
          break;
        }
      }

      // Create a new LS Process
      if(m_LSproc == null)
      {
        System.Diagnostics.Trace.WriteLine("Launching " + lsExePath);
        ProcessStartInfo si = new ProcessStartInfo(lsExePath);
        si.UseShellExecute = false;
        m_LSproc = Process.Start(si);
        if(m_LSproc != null)
        {

          m_LSproc.EnableRaisingEvents = true;

          // wait fot the jsut lanuched ls process's message pump to run
          if(!m_LSproc.WaitForInputIdle(2000))
          {
            System.Diagnostics.Trace.WriteLine("LaunchLineShaft: WaitForinputIdle timed out after 2000 ms");
            m_LSproc.Dispose();
            m_LSproc = null;
            return false;
          }
        }
      }
      #endregion

      m_pLS = new LineShaftInterfaceClass();
      if (m_pLS != null)
      {
	// The sink is advised before the cast, so notifications can arrive as soon as the interface
	// exists.
	m_eventSink = new EventSink(m_pLS, this);
      }
      if (m_pLS != null && m_pILS == null)
      {
	m_pILS = (ILineShaftInterface)m_pLS;
      }
    }
    
    if(m_LSproc == null || m_pLS == null || m_pILS == null)
    {
      ret = false;
    }
    else
    {
      ret = true;
      // Exited is subscribed only on success, so a failed launch never triggers LSproc_Exited.
      m_LSproc.Exited += new EventHandler(LSproc_Exited);
    }
    return ret;
  }
}
}
