using System.Text.RegularExpressions;

namespace Data
{
    public static class sQuery
    {
        /// <summary>
        /// A path local to the server, such as C:\Data, is reached through the server's
        /// administrative share, \\server\C$\Data; any other path is returned as it is.
        /// </summary>
        public static string GetServerPath(string serverName, string path)
        {
            if (!sCore.IsLocalPath(path))
                return path;
            return @"\\" + serverName + @"\" + path.Substring(0, 1) + "$" + path.Substring(2);
        }
    }
}
