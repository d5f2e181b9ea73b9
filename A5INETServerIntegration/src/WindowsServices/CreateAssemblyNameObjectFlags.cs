/*
 * Creation options for an assembly name object: zero by default, 0x1 to parse a display name.
 */
namespace WindowsServices
{
    internal enum CreateAssemblyNameObjectFlags
    {
        CANOF_DEFAULT = 0,
        CANOF_PARSE_DISPLAY_NAME = 0x1,
    }
}
