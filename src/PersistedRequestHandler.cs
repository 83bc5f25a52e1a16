/*
 * Locates, reads, decodes and deletes request files persisted on disk. GetGuidanzRequestFileList
 * lists the .dat files in a fixed folder under the common application data directory, and
 * GetCSSRequestFromFile reads one file and reverses its character XOR encoding, deleting a file
 * that decodes to nothing. Two more methods build alternative folder paths, returning an empty
 * string on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Torlalor.INSITE.MessageLogger;
using Torlalor.INSITE.MessageLogger.ApplicationMessageLogger;

namespace InsiteCssService.Helper
{
    /// <summary>
    /// CSS request file handler
    /// </summary>
    internal class PersistedRequestHandler
    {

        private ActivityLogger logger = new ActivityLogger();
        /// <summary>
        /// Gets the CSS request from file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public string GetCSSRequestFromFile(string fileName)
        {
            string retVal = string.Empty;
            try
            {
                // A missing file gives an empty string without logging or deleting.
                if (File.Exists(fileName))
                {
                    using (StreamReader fileReader = new StreamReader(fileName))
                    {
                        string encData = fileReader.ReadToEnd();
                        retVal = EncryptDecrypt(encData);
                    }
                    // An empty result means an empty file; it is deleted here, after the using
                    // block has released the reader's handle, so it is not picked up again.
                    if (retVal == "")
                    {
                        logger.LogCssService("InsiteGuidanzService::Unable to read Guidanz request from file " + fileName);
                        DeleteCSSRequestFile(fileName);
                    }
                }
            }
            catch (IOException)
            {
                // An IOException while reading also yields an empty string but leaves the file in
                // place.
                retVal = "";
                logger.LogCssService("InsiteGuidanzService::Unable to read Guidanz request from file " + fileName);
            }
            return retVal;
        }

        /// <summary>
        /// Deletes the css request file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void DeleteCSSRequestFile(string fileName)
        {
            try
            {
                // Deleting a file that does not exist raises no exception; errors other than I/O
                // and access failures reach the caller.
                File.Delete(fileName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                MessageLogger.LogMessage(MessageType.Error, "GuidanzDebug DeleteCSSRequestFile::Unable to delete file " + fileName);
            }
        }

        /// <summary>
        /// Gets the persisted Guidanz request folder path.
        /// </summary>
        public string GetPersistedGuidanzRequestPath()
        {
            string retVal = string.Empty;
            try
            {
                retVal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torlalor_Inc\\Guidanz");
            }
            catch (IOException e)
            {
                logger.LogCssService("InsiteGuidanzService::GetPersistedGuidanzRequestPath to get the Guidanz folder path " + e.ToString());
            }
            catch (Exception e)
            {
                logger.LogCssService("Exception InsiteGuidanzService::GetPersistedGuidanzRequestPath to get the Guidanz folder pathe " + e.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Built like the path above with a different subfolder; any exception yields an empty
        /// string.
        /// </summary>
        public string GetPersistedCSSRequestPath()
        {

            string retVal = string.Empty;
            try
            {
                retVal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torlalor_Inc\\CSS");
            }
            catch
            {
            }
            return retVal;
        }

        public string GetPersistedOldCSSRequestPath()
        {
            string retVal = string.Empty;

            // If the key is absent, OpenSubKey returns null and GetValue below throws inside the
            // try, so the result stays empty; a missing value does the same through ToString on
            // null.
            using (RegistryKey myKey = Registry.LocalMachine.OpenSubKey(Constants.CSSAddinRegPath))
            {
                try
                {
                    retVal = myKey.GetValue("Directory", null).ToString();
                    retVal = Path.Combine(retVal, "CSS");
                }
                catch
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Getting the list of CSS request files from the path
        /// </summary>
        public List<String> GetGuidanzRequestFileList()
        {
            string cssPath = GetPersistedGuidanzRequestPath();
            List<String> files = new List<string>();
            DirectoryInfo dir = new DirectoryInfo(cssPath);
            if (dir.Exists)
            {
                // Only the top folder is searched and only names matching *.dat; full paths are
                // returned.
                FileInfo[] fileInfos = dir.GetFiles(Constants.PersistedFileFilter, SearchOption.TopDirectoryOnly);

                // return the list of file names
                foreach (var item in fileInfos)
                {
                    files.Add(item.FullName);
                }
            }

            return files;
        }

        /// <summary>
        /// XOR with 13 flips the same bits each time, so this one routine both encodes and decodes;
        /// empty input returns empty.
        /// </summary>
        private string EncryptDecrypt(string textToEncrypt)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in textToEncrypt.ToCharArray())
            {
                sb.Append((char)(c ^ 13));
            }
            return sb.ToString();
        }
    }
}
