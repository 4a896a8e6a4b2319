/*
 * Reads an update config file into parallel arrays that describe the files to fetch, then checks
 * the local copies against their MD5 hashes. parseUpdaterConfig takes the first meaningful line as
 * the base URL and requires "{update config}" as the next one. Each later line of the form
 * name|hash|relative path becomes one entry, with a local path under globalclass.UpdateTEMP() and
 * a server path under the base URL. isValidUpdaterHash parses on demand when no file list exists
 * yet, then compares every file's hash with its listed value. The base URL, header flag and arrays
 * live on the instance and persist across calls.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace UsbStickguard_Update
{
    public class utUpdater
    {

        /// <summary>
        /// Arrays filled by parsing are parallel: index i in _updaterFiles, _updaterHash,
        /// _updaterFiles_absolPath and _updaterFiles_absolServerPath describes the same entry.
        /// </summary>
        public class _updaterInfo
        {
            public string[] _updaterFiles;
            public string[] _updaterHash;
            public string[] _TargetPath;
            public string[] _updaterFiles_absolPath;
            public string[] _updaterFiles_absolServerPath;
        }

        /// <summary>
        /// Becomes true once the header line has been read, so every following line is treated as a
        /// file entry.
        /// </summary>
        private bool _updater = false;
        private StringBuilder sb;
        private _updaterInfo updaterInfo = new _updaterInfo();
        private string _baseUrl = "";

        public string get_baseUrl
        {
            get { return _baseUrl; }
        }

        public _updaterInfo getUpdaterInfo
        {
            get { return updaterInfo; }
        }


        private MD5 md5Hasher = MD5.Create();

        /// <summary>
        /// Produces lowercase hex, two characters per byte, so 32 characters for an MD5 digest,
        /// which matches the lowercased hashes from the config.
        /// </summary>
        protected string GetHashFromFile(string fileName)
        {
            sb = new StringBuilder();
            using (var fs = File.OpenRead(fileName))
                foreach (var b in md5Hasher.ComputeHash(fs))
                    sb.Append(b.ToString("x2"));

            return sb.ToString();
        }

        public bool isValidUpdaterHash(string _configfile)
        {
            // No file list yet means the config was not parsed.
            if (updaterInfo._updaterFiles_absolPath == null)
                parseUpdaterConfig(_configfile);

            // Still null if parsing failed before any entry was added, which yields false.
            if (updaterInfo._updaterFiles_absolPath != null)
            {
                for (int i = 0; i < updaterInfo._updaterFiles_absolPath.Length; i++)
                {
                    // A missing file makes File.OpenRead throw out of this method instead of
                    // returning false.
                    if (!GetHashFromFile(updaterInfo._updaterFiles_absolPath[i]).Equals(updaterInfo._updaterHash[i]))
                            return false;
                }
                return true;
            }
            return false;
        }

        public string ConvertServerPath(string tmp, string relPath)
        {
            // A "//" in the relative path becomes a backslash before it is joined to the temp
            // folder.
            string combined = Path.Combine(tmp, relPath.Replace("//", "\\"));
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(tmp) ? "." : tmp);
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(combined).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Target path is outside the update folder");
            return combined;
        }

        public bool parseUpdaterConfig(string _configfile)
        {
            try
            {
                string tmp = globalclass.UpdateTEMP();
                int j = 0;
                using (FileStream fs = new FileStream(_configfile, FileMode.Open))
                {
                    string line = "";
                    StreamReader sR = new StreamReader(fs);

                    // On an empty file, line stays "" and is skipped, so nothing is added.
                    do
                    {
                        if (!sR.EndOfStream)
                            line = sR.ReadLine().ToLower();

                        if (!line.Trim().StartsWith("//") && !line.Trim().Equals(""))
                        {
                            if (line.Length > 0 && _baseUrl.Length == 0)
                            {
                                _baseUrl = _fixBaseUrl(line);
                            }
                            else if (!_updater)
                            {
                                if (!line.Equals("{update config}"))
                                    throw new Exception("Invalid Config File");
                                _updater = true;
                            }
                            else
                            {
                                int b = j + 1;
                                Array.Resize(ref updaterInfo._updaterHash, b);
                                Array.Resize(ref updaterInfo._updaterFiles, b);
                                Array.Resize(ref updaterInfo._updaterFiles_absolPath, b);
                                Array.Resize(ref updaterInfo._updaterFiles_absolServerPath, b);
                                
                                // A line with fewer than three fields throws here; the catch
                                // returns false, and entries added before it remain.
                                String[] tmpStrings = line.Split('|');
                                updaterInfo._updaterFiles[j] = tmpStrings[0];
                                updaterInfo._updaterHash[j] = tmpStrings[1].ToLower();
                                updaterInfo._updaterFiles_absolPath[j] = ConvertServerPath(tmp, tmpStrings[2].ToLower());
                                updaterInfo._updaterFiles_absolServerPath[j] = Path.Combine(_baseUrl, tmpStrings[0]);
                                j++;
                            }
                        }
                    } while (!sR.EndOfStream);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string _fixBaseUrl(string _url) {
            if (!(_url.EndsWith("/") || _url.EndsWith("\\")))
                return (_url + "/");
            else
                return _url;
        }
    }
}
