using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Collections.Specialized;

namespace A5INETServerIntegration
{
    /// <summary>
    /// Abstrakte Klasse mit Methoden und Eigenschaften ähnlich wie HttpRequest, um bspw. auch den WebComponentServer nutzen zu können
    /// soll vereinheitlichend zwischen Webforms- und ISAPI-Ansatz wirken
    /// </summary>
    public abstract class IA5Request : IDisposable
    {        
        /// <summary>
        /// Temporäre Dateien, im Dispose-Event aufräumen
        /// </summary>
        protected List<string> m_TemporaryFiles = new List<string>();

        /// <summary>
        /// Temporäres Verzeichnis, im Dispose-Event aufräumen
        /// </summary>
        protected string m_TemporaryDirectory = String.Empty;

        #region --- IDisposable Member ---

        /// <summary>
        /// Dispose ist true wenn Dispose aufgerufen wurde
        /// </summary>
        private bool m_IA5RequestDisposed = false;

        /// <summary>
        /// Dispose!
        /// </summary>
        public void Dispose()
        {            
            // Dispose(true) does the cleanup, and SuppressFinalize keeps any finalizer in a
            // derived class from running it a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Räumt temporäre Dateien und Verzeichnisse auf
        /// </summary>
        protected virtual void Dispose(bool Disposing)
        {
            // The flag is set only after both cleanup steps finish. If the directory delete below
            // throws, the flag stays false and a later Dispose call tries the whole cleanup again.
            if (!m_IA5RequestDisposed)
            {
                if (m_TemporaryFiles != null)
                {
                    foreach (string tempfile in m_TemporaryFiles)
                    {
                        // Files that are already gone are skipped.
                        if (File.Exists(tempfile))
                        {
                            // A file that cannot be deleted, for example because it is still open,
                            // is skipped so that the remaining files are still removed.
                            try
                            {
                                File.Delete(tempfile);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                    }
                }

                if (!String.IsNullOrEmpty(m_TemporaryDirectory) && Directory.Exists(m_TemporaryDirectory))
                {
                    // This is a recursive delete, so everything callers placed under
                    // TemporaryDirectory goes with it. It is not wrapped in try/catch, so any
                    // exception reaches the caller of Dispose.
                    Directory.Delete(m_TemporaryDirectory, true);
                }
                m_IA5RequestDisposed = true;
            }
        }

        #endregion

        #region --- Temporäre Dateien ---

        /// <summary>
        /// Liefert einen temporären Dateinamen zurück
        /// </summary>
        public string GetRequestTempFileName(string FileExtension = ".tmp")
        {
            // Temporäre Datei holen
            string tempfilename = Path.GetTempFileName();
            
            // Hinten dran die FileExtension hängen
            if (!tempfilename.EndsWith(FileExtension, StringComparison.CurrentCultureIgnoreCase))
            {
                // Path.GetTempFileName has already created an empty file ending in ".tmp". With
                // ".pdf", a name like "tmpA1B2.tmp" becomes "tmpA1B2.pdf". With the default
                // ".tmp", no rename happens.
                string destFilename = Path.ChangeExtension(tempfilename, FileExtension);
                // If the move fails, for example because the target name already exists, the
                // original ".tmp" file is kept and tracked instead.
                try
                {
                    File.Move(tempfilename, destFilename);
                    tempfilename = destFilename;
                }
                catch
                {
                    // Es spielt keine Rolle, die Extension hintenrangehängt wird (s.o.)
                }
            }

            // In Collection der temporären Dateinamen aufnehmen
            m_TemporaryFiles.Add(tempfilename);
            // The returned file already exists and is empty. It is deleted when the request is
            // disposed.
            return tempfilename;
        }

        #endregion
        
        /// <summary>
        /// Gibt an, ob der Preview-Modus aktiv ist; liefert derzeit immer false
        /// </summary>
        public bool IsWorkingPreview 
        { 
            get 
            { 
                // This property always returns false.
                return false; 
            } 
        }
        
        /// <summary>
        /// Temporäres Verzeichnis, ist abhängig vom Temporary-Verzeichnis des Systems
        /// und enthält zusätzlich ein Zufallsverzeichnis
        /// </summary>
        public string TemporaryDirectory
        {
            get
            {
                // The folder is created lazily on first access. It lives under the system temp
                // path with a random name, and every later call reuses the same folder.
                if (String.IsNullOrEmpty(m_TemporaryDirectory))
                {
                    string path = System.IO.Path.GetRandomFileName();
                    m_TemporaryDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), path);
                    Directory.CreateDirectory(m_TemporaryDirectory);
                }
                // The separator is appended only to the returned value so that callers can append
                // file names directly. The field keeps the path without it, and Dispose deletes
                // that path.
                return m_TemporaryDirectory + "\\";
            }
        }

        #region --- HttpRequest-Befehle ---

        /// <summary>
        /// Pfad des aktuellen Aufrufs
        /// </summary>
        public abstract string ApplicationRoot { get; }

        /// <summary>
        /// Pfad des Servers
        /// </summary>
        public abstract string ApplicationRootUrl { get; }

        /// <summary>
        /// Lässt sich den Pfad der Ressource ermitteln (Z.b Bilder)
        /// </summary>
        public abstract string A5WIncludePath { get; }

        /// <summary>
        /// Liefert die Länge des Body-Inhalt
        /// </summary>
        public abstract double ContentLength { get;  }

        /// <summary>
        /// Liefert oder setzt den Media-Type
        /// </summary>
        public abstract string ContentType { get; set; }

        /// <summary>
        /// Liefert die Cookies des Aufrufs
        /// </summary>
        public abstract HttpCookieCollection Cookies { get; }

        /// <summary>
        /// Liefert die Formularinformationen aus der Seite
        /// </summary>
        public abstract NameValueCollection Form { get; }

        /// <summary>
        /// Liefert den Inhalt des Headers zurück
        /// </summary>
        public abstract NameValueCollection Headers { get; }

        /// <summary>
        /// Methode des Aufrufs
        /// </summary>
        public abstract string HttpMethod { get; }
        
        /// <summary>
        /// Host des Aufrufs
        /// </summary>
        public abstract string Host { get; }
        
        /// <summary>
        /// liefert zurück, ob der Aufruf aus dem selben Host kommt
        /// </summary>
        public abstract bool IsLocal { get; }

        /// <summary>
        /// Kombination aus QueryString, Form, Cookies (in dieser Reihenfolge)
        /// </summary>
        public abstract NameValueCollection Params { get; }

        /// <summary>
        /// Liefert die Parameter des Query-Strings
        /// </summary>
        public abstract NameValueCollection QueryString { get; }

        /// <summary>
        /// Liefert den nicht verarbeiteten URL zurück
        /// </summary>
        public abstract string RawUrl { get; }

        /// <summary>
        /// URI des verweisenden Dokuments
        /// (wurde früher mal Miss-Geschrieben)
        /// </summary>
        public abstract string Referer { get; }

        /// <summary>
        /// liefert die IP des Absenders
        /// </summary>
        public abstract string Remote_Addr { get; }
        
        /// <summary>
        /// Liefert den Absoluten Pfad der Anwendung
        /// </summary>
        public abstract string Request_Uri { get; }

        /// <summary>
        /// Liefert den Namen des aufgerufenen Objektes auf dem Webserver
        /// </summary>
        public abstract string ScriptName { get; }
        
        /// <summary>
        /// Liefert den Inhalt der ServerVariablen zurück
        /// </summary>
        public abstract NameValueCollection ServerVariables { get; }

        /// <summary>
        /// Liefert den Wert aus HTTP_USER_AGENT-Eintrag zurück zurück
        /// </summary>
        public abstract string UserAgent { get; }

        /// <summary>
        /// liefert die IP zurück 
        /// abhängig von der Netzwerkinfrastruktur kann dies mehrfache Einträge liefern, durch Komma getrennt
        /// </summary>
        public abstract string UserHostAddress { get; }

        /// <summary>
        /// Liefert die Variablen des Aufrufs
        /// </summary>
        public abstract object Variables { get; }

        /// <summary>
        /// siehe ScriptName
        /// </summary>
        public abstract string Script_Name { get; }
        #endregion
    }
}
