/*
 * Categories stored in DotMedAdapterException.Type; ET_UNKNOWN is its parameterless default.
 */
namespace LineshaftDotMedHelper
{
    public enum ErrorType
    {
        ET_UNKNOWN,
        ET_INVALIDARGS,
        ET_SERIALIZEFAILED,
        ET_SOURCEREQNOTFOUND,
        ET_NONE
    };
}
