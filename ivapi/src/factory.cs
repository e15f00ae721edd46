/*
 * Finds where the viewer API implementation assembly and viewer executable live, then loads that
 * assembly by reflection and builds the API object from it. FindViewerVersion fills the two
 * thread-static fields, starting from bare file names and replacing them with full paths only when
 * those files exist. CreateSelvatiaViewerAPI calls it first, because it reads both fields right
 * afterwards. With no explicit path, an install subfolder name is read from a per-server entry in
 * the local application data version.ini, falling back to the shared version.ini under Program
 * Files. Any failure to load or construct gives null rather than an exception.
 */
using System;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace ivapi
{
  public class Factory : IFactory
  {
    /// <summary>
    /// One per thread, so factories creating APIs concurrently keep their own lookup results.
    /// </summary>
    [ThreadStatic]
    protected static string m_ViewerExecutable;
    [ThreadStatic]
    protected static string m_APIDll;

    public ISelvatiaViewerAPI CreateSelvatiaViewerAPI(string server, string path)
    {
      FindViewerVersion(server, path);
      try
      {
	Assembly a = Assembly.LoadFrom(m_APIDll);
	Type t = a.GetType("ivapiimpl.SelvatiaViewerAPI");
	if (t != null)
	{
	  // The implementation type must have a constructor taking the server name and the resolved
	  // executable path.
	  return (ISelvatiaViewerAPI)Activator.CreateInstance(t, new Object[] { server, m_ViewerExecutable });
	}
      }
      catch (Exception)
      {
      }
      return null;
    }

    protected static void FindViewerVersion(string server, string path)
    {
      // Start with defaults
      m_APIDll = "ivapiimpl.dll";
      m_ViewerExecutable = "Miv2Lib.exe";

      if (!string.IsNullOrEmpty(path))
      {
	if (Directory.Exists(path))
	{
	  string prog = path + @"\" + m_ViewerExecutable;
	  string dll = path + @"\ivapiimpl.dll";

	  if (File.Exists(prog))
	  {
	    m_ViewerExecutable = prog;
	  }

	  if (File.Exists(dll))
	  {
	    m_APIDll = dll;
	  }
	}
	else
	{
	  // A path that is not an existing directory is taken as the executable itself, while the DLL
	  // keeps its default name.
	  m_ViewerExecutable = path;
	}
      }
      else
      {
	string progfiles32 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
	string progfiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
	string mivFolder = "";
	// The 32-bit Program Files folder is preferred whenever that variable is set and the folder
	// exists.
	if (progfiles32 != null && Directory.Exists(progfiles32))
	{
	  mivFolder = progfiles32 + @"\Selvatia.3\Miv";
	}
	else
	{
	  mivFolder = progfiles + @"\Selvatia.3\Miv";
	}

	string localappdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
	try
	{
	  string instSubDir = GetVersionFromFile("[SERVER " + server + "]", "MIV", localappdata + @"\Selvatia.3\Miv\version.ini");
	  // An empty result means the file, section or key was missing, so the shared install-wide
	  // version.ini is consulted next.
	  if (instSubDir.Length == 0)
	  {
	    instSubDir = GetVersionFromFile("[MIV]", "VERSION", mivFolder + @"\version.ini");
	  }

	  if (instSubDir.Length > 0)
	  {
	    string dir = mivFolder + @"\" + instSubDir;
	    string prog = dir + @"\Miv2Lib.exe";
	    if (File.Exists(prog))
	    {
	      m_ViewerExecutable = prog;
	    }
	    string dll = dir + @"\ivapiimpl.dll";
	    if (File.Exists(dll))
	    {
	      m_APIDll = dll;
	    }
	  }
	}
	catch (Exception)
	{
	  // unexpected exception - ignore and use defaults
	  m_APIDll = "ivapiimpl.dll";
	  m_ViewerExecutable = "Miv2Lib.exe";
	}
	finally
	{
	  Trace.Write("Using API implementation: ");
	  Trace.WriteLine(m_APIDll);
	}
      }
    }

    static string GetVersionFromFile(string sectionName, string lineHeader, string versionFile)
    {
      string ret = "";
      if (File.Exists(versionFile))
      {
	using (StreamReader sr = new StreamReader(versionFile))
	{
	  // search for required section
	  String inLine;
	  bool foundSection = false;
	  while ((inLine = sr.ReadLine()) != null)
	  {
	    if (inLine.Trim().StartsWith(sectionName))
	    {
	      foundSection = true;
	      break;
	    }
	  }

	  if (foundSection)
	  {
	    while ((inLine = sr.ReadLine()) != null)
	    {
	      // Reaching another section header stops the search, so keys are only matched inside the
	      // requested section.
	      if (inLine.Trim().StartsWith("["))
	      {
		break; // found start of another section
	      }

	      if (inLine.Trim().StartsWith(lineHeader))
	      {
		// assume string of form "VERSION = 3"
		int v = inLine.IndexOf('=');
		// A matching line with no '=' after its first character ends the search with an empty
		// result instead of checking later lines.
		if (v <= 0)
		{
		  break;
		}

		// The value is everything after '=', trimmed, so "VERSION = 3" yields "3".
		ret = inLine.Substring(v + 1).Trim();
		break;
	      }
	    }
	  }
	}
      }
      return ret;
    }
  }
}
