using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;

namespace RalriTor.Data
{
    /// <summary>
    /// Windows Search index helper for finding audio files inside user-selected roots.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal static class WindowsFileSearch
    {
        private const string ConnectionString =
            "Provider=Search.CollatorDSO;Extended Properties=\"Application=Windows\"";

        /// <summary>
        /// Returns paths of indexed audio files under the supplied roots whose names contain the text.
        /// Null means nothing was found or Windows Search is unavailable.
        /// </summary>
        public static IReadOnlyList<string> Search(
            IReadOnlyList<string> roots,
            string text,
            int cap)
        {
            if (roots == null || roots.Count == 0 || string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            string scopeClauses = string.Join(" OR ", roots.Select(ScopeClause));
            // Bracketing [, % and _ makes them match themselves instead of acting as LIKE wildcards.
            string escaped = Escape(text).Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
            // Max(1, cap) keeps TOP at least 1, so a cap of 0 or a negative cap still asks for one
            // row instead of producing invalid SQL.
            string sql =
                $"SELECT TOP {System.Math.Max(1, cap)} System.ItemPathDisplay FROM SystemIndex " +
                $"WHERE ({scopeClauses}) " +
                $"AND System.ItemType IN ('.wav','.mp3','.ogg','.oga','.flac','.aiff','.aif','.wv') " +
                $"AND System.FileName LIKE '%{escaped}%' " +
                "ORDER BY System.ItemPathDisplay";

            List<string> paths = new List<string>();
            try
            {
                using (OleDbConnection connection = new OleDbConnection(ConnectionString))
                {
                    connection.Open();
                    using (OleDbCommand command = new OleDbCommand(sql, connection))
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string path = reader.IsDBNull(0) ? null : reader.GetString(0);
                            // Index entries can outlive their files, so a path is only returned if
                            // the file still exists on disk.
                            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                            {
                                paths.Add(path);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                return null;
            }

            return paths.Count > 0 ? paths : null;
        }

        private static string ScopeClause(string root)
        {
            // Paths become forward-slash with no trailing slash, e.g. "C:\Samples\" gives
            // SCOPE='file:C:/Samples'.
            string full = Path.GetFullPath(root).Replace('\\', '/').TrimEnd('/');
            return "SCOPE='file:" + Escape(full) + "'";
        }

        private static string Escape(string value)
        {
            // Doubling single quotes keeps a quote in a name or path from ending the SQL string
            // literal.
            return value.Replace("'", "''");
        }
    }
}
