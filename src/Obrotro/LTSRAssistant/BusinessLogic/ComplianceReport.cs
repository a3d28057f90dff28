/*
 * Collects one row per scanned machine in memory and renders the rows as a single HTML page: a
 * title, the generation time and a table led by its header row, with every text HTML-encoded.
 * Write saves the page under a fixed name in the given folder and returns its path; Package zips a
 * whole folder into one file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using Obrotro.LTSRAssistant.Messages;

namespace Obrotro.LTSRAssistant.BusinessLogic
{
    /// <summary>
    /// The rows of a scan, written as an HTML file.
    /// </summary>
    internal class ComplianceReport
    {
        /// <summary>
        /// A fixed name, so a second Write into the same folder overwrites the first report.
        /// </summary>
        internal const string FileName = "ComplianceReport.html";

        private readonly List<string[]> mRows = new List<string[]>();

        /// <summary>
        /// Values are stored in the order of the header columns that Write emits.
        /// </summary>
        internal void AddRow(string machine, string component, string versionFound, string versionRequired, string status) =>
            mRows.Add(new[] { machine, component, versionFound, versionRequired, status });

        /// <summary>
        /// Writes the report into the folder and returns the file's path.
        /// </summary>
        internal string Write(string folder)
        {
            var html = new StringBuilder();
            html.AppendFormat("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{0}</title>", Encode(Message.Report_Title));
            html.Append("<style>body{font-family:sans-serif}table{border-collapse:collapse}td,th{border:1px solid #999;padding:4px 8px;text-align:left}</style></head>\n<body>");
            // Report_Generated formats the current time with the current culture.
            html.AppendFormat("<h1>{0}</h1><p>{1}</p>\n<table>\n", Encode(Message.Report_Title), Encode(string.Format(Message.Report_Generated, DateTime.Now)));
            AppendRow(html, "th", Message.Report_Machine, Message.Report_Component, Message.Report_VersionFound, Message.Report_VersionRequired, Message.Report_Status);
            foreach (var row in mRows)
            {
                AppendRow(html, "td", row);
            }
            html.Append("</table></body></html>\n");
            string path = Path.Combine(folder, FileName);
            File.WriteAllText(path, html.ToString(), Encoding.UTF8);
            return path;
        }

        /// <summary>
        /// Zips the report's folder into the package, replacing an older one.
        /// </summary>
        internal static void Package(string folder, string package)
        {
            // ZipFile.CreateFromDirectory fails when the target exists, so any old package is
            // deleted first; File.Delete does nothing when there is no such file.
            File.Delete(package);
            ZipFile.CreateFromDirectory(folder, package);
        }

        private static void AppendRow(StringBuilder html, string cell, params string[] values)
        {
            html.Append("<tr>");
            foreach (var value in values)
            {
                html.AppendFormat("<{0}>{1}</{0}>", cell, Encode(value));
            }
            html.Append("</tr>\n");
        }

        /// <summary>
        /// Null becomes an empty cell, as for a version that was not found.
        /// </summary>
        private static string Encode(string text) => WebUtility.HtmlEncode(text ?? string.Empty);
    }
}
