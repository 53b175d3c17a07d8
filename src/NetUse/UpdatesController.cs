/*
 * Checks a remote text file for a newer release and offers to open its download link.
 * CheckForUpdate reads fixed lines of the response and compares versions with VersionCompare.
 * InteractiveCheckForUpdate calls it under a wait cursor, asks the user, and starts the link when
 * confirmed. Network and parse errors are not caught here and reach the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace NetUse
{
    class UpdatesController
    {
        /// <summary>
        /// betaCheck only picks which file is read. The first, second and fifth lines of the
        /// response are the version, link and minimum version, and the two in between are skipped.
        /// Returns link;minVersion when an update applies, otherwise null.
        /// </summary>
        public static string CheckForUpdate(bool betaCheck, bool majorUpdate)
        {
            HttpWebRequest webRequest;
            if (betaCheck)
                webRequest = WebRequest.Create("https://www.pelnovel.com/software/netuse/beta.ini") as HttpWebRequest;
            else
                webRequest = WebRequest.Create("https://www.pelnovel.com/software/netuse/updates.ini") as HttpWebRequest;
            webRequest.Accept = "*/*";
            webRequest.KeepAlive = false;
            // The response must arrive within 30000 ms, 30 seconds, or GetResponse throws.
            webRequest.Timeout = 30000;
            var responseReader = new StreamReader(webRequest.GetResponse().GetResponseStream());
            string version = responseReader.ReadLine();
            string link = responseReader.ReadLine();
            responseReader.ReadLine();
            responseReader.ReadLine();
            string minVersionForAutoUpgrade = responseReader.ReadLine();
            responseReader.Close();
            var currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (VersionCompare(version, currentVersion) || (!majorUpdate && !string.IsNullOrEmpty(minVersionForAutoUpgrade) && VersionCompare(minVersionForAutoUpgrade, currentVersion)))
                return link + ";" + minVersionForAutoUpgrade;
            return null;
        }

        public static bool InteractiveCheckForUpdate()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                var updateInfo = CheckForUpdate(false, false);
                Cursor.Current = Cursors.Default;
                if (updateInfo != null)
                {
                    // The split gives [link, minVersion].
                    var parts = updateInfo.Split(';');
                    // The dialog shows parts[1], the minimum version from the response.
                    if (MessageBox.Show(
                            Application.ProductName + " v" + parts[1] +
                            " now available. Install now?", Application.ProductName,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        string downloadUrl = parts[0];
                        // A link that is not a well-formed absolute URI is not started, but true
                        // is still returned because the user agreed.
                        if (Uri.IsWellFormedUriString(downloadUrl, UriKind.Absolute))
                        {
                            Process pr = new Process { EnableRaisingEvents = false, StartInfo = { FileName = downloadUrl } };
                            pr.Start();
                        }

                        return true;
                    }

                }
            }
            finally
            {
                // Restores the cursor even when the check throws.
                Cursor.Current = Cursors.Default;
            }

            return false;
        }
        /// <summary>
        /// Returns true when newVer is greater, compared number by number. Example: 1.2.10 vs 1.2.9
        /// is true, and 1.2 vs 1.3 and 1.2 vs 1.2.0.0 are false. It assumes curVer has at least as
        /// many parts and int.Parse throws on anything that is not a number.
        /// </summary>
        public static bool VersionCompare(string newVer, string curVer)
        {
            var newV = newVer.Split('.');
            var curV = curVer.Split('.');
            if (newVer == curVer) return false;
            // The loop runs over newVer's parts, and the first unequal part decides the result.
            for (var i = 0; i < newV.Length; i++)
            {
                if (int.Parse(newV[i]) < int.Parse(curV[i]))
                    return false;
                if (int.Parse(newV[i]) != int.Parse(curV[i])) return true;
            }
            return false;
        }
    }
}
