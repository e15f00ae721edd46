namespace LineShaftWrapper
{
  public static class Constants
  {
    /// <summary>
    /// Matched against exception messages, so it must equal the system's error text; the
    /// HRESULT below is the same failure in any display language.
    /// </summary>
    public const string LS_UNAVAILABLE = "The RPC server is unavailable";
    public const int RPC_S_SERVER_UNAVAILABLE = unchecked((int)0x800706BA);
    public const string VIEWER_EXE = "Miv2lib.exe";
    public const string VIEWER_DEB_EXE = "Miv2lib_deb.exe";
    public const string LS_NOT_RUNNING = "LineShaft exe is not running";
  }
}
