using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.IO;
using A5DotNetReentry;

namespace A5XbasicAppServer
{
    /// <summary>
    /// A5XbasicAppServerSession Management
    /// </summary>
    public class A5WebSessionManager : IDisposable
    {
        protected bool m_EnableSessionFolderProperty;
        protected bool m_BaseFolderIsTempFolder;
        /// <summary>
        /// The lifetime is in seconds. CreateNewSession converts it to whole minutes.
        /// </summary>
        protected int m_SessionLifetime;
        protected XBasicSession m_XBasicSession;
        protected string m_BaseFolder = "";
        /// <summary>
        /// A value of -1, any value up to 0, or 9999 means there is no session limit.
        /// </summary>
        protected int m_MaxSessions = -1;
        protected bool m_OwnSessionFolder = true; // Default charakteristik, verhindert Folder löschen, falls angelegt von 3rd Party
        protected Dictionary<string, A5INETServerIntegration.A5INETSessionContext> m_SessionCache = new Dictionary<string, A5INETServerIntegration.A5INETSessionContext>();
        
        #region --- Kontruktion und Destruktion ---

        /// <summary>
        /// SessionManager
        /// </summary>
        public A5WebSessionManager(XBasicSession XBSession, int SessionLifetime = 900, string BaseSessionFolder = "", bool EnableSessionFolderProperty = false, int MaxSessions = -1)
        {
            m_EnableSessionFolderProperty = EnableSessionFolderProperty;
            m_MaxSessions = MaxSessions;
            m_SessionLifetime = SessionLifetime;
            m_XBasicSession = XBSession;

            // An empty folder setting falls back to the system temp path. That path is flagged so
            // it is never deleted, either here or in Dispose.
            if (String.IsNullOrEmpty(BaseSessionFolder))
            {
                m_BaseFolder = Path.GetTempPath();
                m_BaseFolderIsTempFolder = true;
            }
            else
            {
                m_BaseFolder = BaseSessionFolder;
            }

            // A configured folder that already exists is wiped completely during construction.
            if (Directory.Exists(m_BaseFolder) && !m_BaseFolderIsTempFolder)
            {
                try
                {
                    Directory.Delete(m_BaseFolder, true);
                }
                catch (UnauthorizedAccessException)
                {
                    // If access is denied, the system temp path is used instead.
                    m_BaseFolder = System.IO.Path.GetTempPath();
                    m_BaseFolderIsTempFolder = true;
                }
                catch
                {
                    // On any other failure the folder is kept but marked as not owned, so Dispose
                    // will leave it in place.
                    m_OwnSessionFolder = false;
                }
            }
            try
            {
                // If creation fails, the system temp path is used instead.
                Directory.CreateDirectory(m_BaseFolder);
            }
            catch
            {
                m_BaseFolder = Path.GetTempPath();
                m_BaseFolderIsTempFolder = true;
            }
        }
        #endregion

        /// <summary>
        /// Finalizer
        /// </summary>
        ~A5WebSessionManager()
        {
            // Finalizer falls Benutzer Dispose vergißt
            Dispose(false);
        }



        #region IDisposable Members

        private bool m_Disposed;

        /// <summary>
        /// Standard Dispose
        /// </summary>
        public void Dispose()
        {
            // Dispose(bool Disposing) wird intern geschrieben
            Dispose(true);
            // le Garbage Collector: Don´t disturb this vital operation!
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected Dispose
        /// </summary>
        protected virtual void Dispose(bool Disposing)
        {
            if (!m_Disposed)
            {
                // Folder schließen falls temporär
                try
                {
                    // The folder is deleted only if it is not the temp path, still exists and is
                    // owned.
                    if (!m_BaseFolderIsTempFolder && Directory.Exists(m_BaseFolder) && m_OwnSessionFolder)
                    {
                        Directory.Delete(m_BaseFolder, true);
                    }
                }
                catch 
                { 
                    // falls nicht, dann auch egal - im Serverfehlerbuch wird ein Eintrag stehen, oder auch nicht
                    // der XBasicSession wird es jedoch nicht stören, denn die ist zu diesem Zeitpunkt ohnehin freigegeben
                }
                
                // Cached sessions are not disposed here. After Dispose, SessionCount and every
                // lookup throw a NullReferenceException because the cache is null.
                m_SessionCache = null;
                m_XBasicSession = null;// darf nicht disposed werden, ist extern angelegt!

                // nur einmal dispose
                m_Disposed = true;
            }
        }
        #endregion

        #region --- Eigenschaften ---
        /// <summary>
        /// Ermittelt wieviele Sessions maximal erlaubt sind
        /// </summary>
        public int MaxSessions { get { return m_MaxSessions; } }

        /// <summary>
        /// Ermittelt die Anzahl der aktuellen Sessions
        /// </summary>
        public int SessionCount { get { return m_SessionCache.Count; } }
        #endregion

        #region --- Methoden ---
        #region --- Publik ---

        /// <summary>
        /// Bereinigt abgelaufene Sessions
        /// </summary>
        public void CleanExpiredSessions()
        {
            List<string> removeKeys;
             
            try
            {
                // This is the same lock that GetSession, UpdateSessionTimestamp and SessionExists
                // take.
                lock (this)
                {
                    removeKeys = new List<string>();
                    // Keys are collected first because removing entries from a Dictionary while
                    // enumerating it throws.
                    foreach (KeyValuePair<string, A5INETServerIntegration.A5INETSessionContext> kvp in m_SessionCache)
                    {
                        // Expiry is Timestamp plus Timeout minutes. This check uses a strict
                        // "greater than", while GetSession already treats the exact expiry instant
                        // as expired.
                        if (DateTime.Now > kvp.Value.Timestamp.AddMinutes(kvp.Value.Timeout))
                        {
                            removeKeys.Add(kvp.Key);
                        }
                    }
                            foreach (string key in removeKeys)
                            {
                                A5INETServerIntegration.A5INETSessionContext Session = null;
                                m_SessionCache.TryGetValue(key, out Session);
                                if(Session!= null)
                                {
                                    // Each session is disposed before it is removed. Any exception
                                    // aborts the rest of the sweep silently.
                                    Session.Dispose();
                                }
                                m_SessionCache.Remove(key);
                    }
                }
            }
                    catch { }
            }

        /// <summary>
        /// Ermittelt anhand SessionId eine Session
        /// </summary>
        public A5INETServerIntegration.A5INETSessionContext GetSession(string Identifier = "", bool Cookieless = false)
        {
            A5INETServerIntegration.A5INETSessionContext A5Session = null;

            //Bugfix: NULL und "" sind unterschiedlich
            Identifier = Identifier.Trim();
            
            try
            {
                lock (this)
                {
                    if (!String.IsNullOrEmpty(Identifier) && m_SessionCache.TryGetValue(Identifier, out A5Session))
                    {
                        if (DateTime.Now >= A5Session.Timestamp.AddMinutes(A5Session.Timeout))
                        {
                            // An expired session is replaced by a new one with its own SessionId,
                            // so callers must use the returned session's id.
                            m_SessionCache.Remove(Identifier);
                            A5Session.Dispose();
                            A5Session = CreateNewSession(Cookieless);
                        }
                        else
                        {
                            A5Session.SetNewSession(false);
                            A5Session.UpdateTimestamp();
                            A5Session.SetCookieless(Cookieless);
                        }
                    }
                    else
                    {
                        A5Session = CreateNewSession(Cookieless);
                    }
                }
            }
            catch (XBasicReturnCodeException ex)
            {
                // The session-limit error from CreateNewSession reaches the caller. Every other
                // exception is swallowed.
                throw ex;
            }
            catch { }
            
            // This can be null if an exception other than XBasicReturnCodeException was swallowed.
            return A5Session;
        }

        /// <summary>
        /// Erzwingt Aktualisierung des Timestamps einer vorhandenen Session
        /// </summary>
        public void UpdateSessionTimestamp(string Identifier)
        {
            //Bugfix: NULL und "" sind unterschiedlich
            Identifier = Identifier.Trim();

            A5INETServerIntegration.A5INETSessionContext A5Session = null;
            
            // An expired entry is neither refreshed nor removed here.
            lock (this)
            {
                if (!String.IsNullOrEmpty(Identifier) && m_SessionCache.TryGetValue(Identifier, out A5Session))
                {
                    if (DateTime.Now < A5Session.Timestamp.AddMinutes(A5Session.Timeout))
                    {
                        A5Session.UpdateTimestamp();
                    }
                }
            }
        }

        /// <summary>
        /// Ermittelt anhand SessionId eine Session
        /// </summary>
        public bool SessionExists(string Identifier)
        {
            //Bugfix: NULL und "" sind unterschiedlich
            if (String.IsNullOrEmpty(Identifier.Trim()))
            {
                return false;
            }
            else
            {
                // Expiry is not checked here, so an expired entry that has not been cleaned up yet
                // still counts as existing.
                lock (this)
                {
                    return m_SessionCache.ContainsKey(Identifier.Trim());
                }
            }
        }
        #endregion
        #endregion

        #region --- Interne Hilfsfunktionen ---
        /// <summary>
        /// Erstellt neue Session-Eintrag und liefert Daten zurück
        /// </summary>
        private A5INETServerIntegration.A5INETSessionContext CreateNewSession(bool Cookieless = false)
        {
            // Bugfix: 9999 erlaubt immer neue Sessions, für Dateiverarbeitungen
            if (m_MaxSessions != 9999 && m_MaxSessions > 0 && this.SessionCount >= m_MaxSessions)
            {
                // For example, with MaxSessions = 50 and 50 cached sessions, the next new session
                // throws, even while expired sessions are still waiting for cleanup.
                throw new XBasicReturnCodeException(30070); // Maximale Anzahl der Sessions überschritten
            }

            // Session-Timeout in Minuten konvertieren
            int MinuteLifetime = System.Convert.ToInt32(m_SessionLifetime / 60);
            
            // Mindestens aber eine Minute Session-Liftetime
            if (MinuteLifetime < 1) { MinuteLifetime = 1; }

            // The lifetime uses integer division: 900 s gives 15 min, 90 s gives 1 min, and 30 s
            // gives 0, which is raised to 1 min.
            A5INETServerIntegration.A5INETSessionContext A5Session = new A5INETServerIntegration.A5INETSessionContext(m_XBasicSession, MinuteLifetime, m_BaseFolder, m_EnableSessionFolderProperty, Cookieless);

            // Auf jeden Fall in Liste aufnehmen, ist völlig egal ob ein A5-Process-Thread den Kontext nutzen will oder nicht, zumindest die aktuelle ID muss bekannt sein
            m_SessionCache[A5Session.SessionId] = A5Session;
            return A5Session;

        }
        #endregion
    }
}
