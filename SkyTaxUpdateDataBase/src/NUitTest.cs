// The database passwords of the original are hidden and are not recovered here: both stay
// empty, so SqliteHelper.SetP yields no password and plain SQLite files open.
namespace Sky.Tax.Doubt
{
    public static class NUitTest
    {
        public static string jet1 = "";
        public static string jet2 = "";
    }
}
