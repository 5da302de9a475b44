namespace SelleVex.Delo
{
    public static partial class SqlQueriesCustom
    {
    }
}
