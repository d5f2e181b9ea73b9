/*
 * Maps integer error codes to message text read from a text file of code=text lines. LookUpText
 * fills the shared static dictionary on first use through LoadDictionary, which parses the lines
 * that LoadErrorFileText finds. That file is looked for beside the running executable and then in
 * each PATH directory. Any exception during loading or lookup is swallowed, and the caller gets a
 * generic unknown-code message instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace A5INETServerIntegration
{
    internal static class BelraRioErrorText
    {
        public static string LookUpText(int Code)
        {
            try
            {
                // The dictionary stays empty until a load adds an entry, so a missing or
                // entry-less file makes every call search for the file again.
                if (m_ErrorText.Count < 1)
                {
                    LoadDictionary();
                }

                if (m_ErrorText.ContainsKey(Code))
                {
                    return m_ErrorText[Code];
                }
            }
            catch (Exception)
            {
                // lookup failures fall through to the generic message
            }

            return string.Format("Unknown error code {0}", Code);
        }

        private static string[] LoadErrorFileText()
        {
            // For example, C:\app\server.exe becomes C:\app\server.errors; only the file name part
            // is reused for the PATH search.
            string errFilename = Path.ChangeExtension(Process.GetCurrentProcess().MainModule.FileName, ".errors");

            string[] fileData = null;
            if (File.Exists(errFilename))
            {
                fileData = File.ReadAllLines(errFilename);
            }
            else
            {
                // We could not find the file next to the executable, look for it on the path
                string pathEnvVar = Environment.GetEnvironmentVariable("PATH");
                // If PATH is unset, pathEnvVar is null and Split throws, which LookUpText catches.
                string[] paths = pathEnvVar.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string singlePath in paths)
                {
                    string nextFile = Path.Combine(singlePath, Path.GetFileName(errFilename));
                    if (File.Exists(nextFile))
                    {
                        fileData = File.ReadAllLines(nextFile);
                        break;
                    }
                }

            }

            return fileData;
        }

        private static void LoadDictionary()
        {
            string[] fileData = LoadErrorFileText();

            if (fileData != null)
            {
                // we know we found the text
                foreach (string singleline in fileData)
                {
                    // Empty pieces are dropped, so "12=Timeout" gives ["12","Timeout"], "=x"
                    // leaves one piece and is skipped, and text after a second '=' is lost.
                    string[] parsedData = singleline.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parsedData.Length > 1)
                    {
                        int errorCode = -1;
                        // The first line for a code wins and later duplicates are ignored.
                        if (int.TryParse(parsedData[0], out errorCode)
                            && (parsedData[1].Length > 0)
                            && (!m_ErrorText.ContainsKey(errorCode)))
                        {
                            // we've got a new, unique error code, add it to the dictionary
                            m_ErrorText.Add(errorCode, parsedData[1]);
                        }
                    }
                }
            }
        }

        private static Dictionary<int, string> m_ErrorText = new Dictionary<int, string>();
    }
}
