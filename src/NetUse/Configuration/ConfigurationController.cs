/*
 * Stores AppSettings in a per-user application data file as a BinaryFormatter graph encrypted with
 * DPAPI, using the user name as extra entropy. Save and Load each open the file on their own. Load
 * falls back to fresh defaults when the file is empty or fails to decrypt or deserialize, and
 * reports the failure in a message box.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace NetUse.Configuration
{
    public class ConfigurationController
    {
        public string Entropy { get; set; }
        public string Secret { get; set; }
        public string SettingsFile { get; set; }

        public ConfigurationController()
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            SettingsFile =
                Path.Combine(root, @"PelnoVel\NetUse\Settings.dat");
            // Entropy must match between Save and Load, so a file written under a different user
            // name fails to decrypt and Load returns defaults.
            Entropy = Environment.ExpandEnvironmentVariables("%USERNAME%");
            // Creating the folder up front lets File.Open in Save and Load succeed on first run.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
        }

        public void Save(AppSettings settings)
        {
            // FileMode.Create truncates any earlier file, so each save replaces it entirely.
            using (var fs = File.Open(SettingsFile, FileMode.Create))
                using (BinaryWriter writer = new BinaryWriter(fs))
            {
                var bf = new BinaryFormatter();
                using (var ms = new MemoryStream())
                {
                    bf.Serialize(ms, settings);
                    var bytes = ProtectedData.Protect(ms.GetBuffer(), Encoding.UTF8.GetBytes(Entropy), DataProtectionScope.LocalMachine);
                    writer.Write(bytes);
                }
            }
        }

        public AppSettings Load()
        {
            // OpenOrCreate leaves an empty file on first run, which reads as zero bytes and yields
            // defaults.
            using (var fs = File.Open(SettingsFile, FileMode.OpenOrCreate))
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    byte[] bytes = reader.ReadBytes((int)fs.Length);
                    if (bytes.Length > 0)
                    {
                        try
                        {
                            using (var ms = new MemoryStream(ProtectedData.Unprotect(bytes, Encoding.UTF8.GetBytes(Entropy), DataProtectionScope.LocalMachine)))
                            {
                                var bf = new BinaryFormatter();
                                return (AppSettings)bf.Deserialize(ms);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Faield to load/parse settings file " + SettingsFile + ". " + ex.Message + " for " + Entropy, "NetUse", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }

                    return new AppSettings();
                }
        }
    }
}
