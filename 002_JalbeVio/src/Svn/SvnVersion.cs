/*
 * Holds the source-control revision and date as compile-time string constants.
 */
namespace JalbeVio.Svn
{
    public static class SvnVersion
    {
        public const string c_Revision = "1212";
        public const string c_Date = "2014.01.29";
    }
}
