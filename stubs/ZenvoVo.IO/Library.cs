// Stand-in for the maker's USB library assembly marker (ZenvoVo.IO.Library), whose version the
// program's About box shows.
namespace ZenvoVo.IO;

public static class Library
{
}
