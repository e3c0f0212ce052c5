namespace Common
{
    public static class Contants
    {
        public enum DBType
        {
            SQLSERVER = 1,
            MYSQL = 2
        }
    }
}
