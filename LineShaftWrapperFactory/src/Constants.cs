/*
 * Holds the implementation DLL file name, the wrapper name and the viewer's install subfolder.
 */
namespace LineShaftWrapper
{
    internal static class Constants
    {
        public const string LS_WRAPPER = "LineShaftWrapper";

        public const string LS_WRAPPER_DLL = "LineShaftWrapper.dll";

        public const string SELVATIA_FOLDER = "\\Selvatia.3\\Miv";
    }
}
