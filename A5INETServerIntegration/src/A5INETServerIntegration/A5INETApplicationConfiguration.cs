/*
 * Holds the server context, the current CallResult and every XBasicSession handed out by the
 * Session property. Dispose releases all tracked sessions and drops the context and result. The
 * configuration lookup methods return an empty string for any name.
 */
using System;
using System.Collections.Generic;
using DrasaFen;
using WelsaRex;
using A5DotNetReentry;
using CallResult = WelsaRex.CallResult;

namespace A5INETServerIntegration
{
    public class A5INETApplicationConfiguration : IA5ApplicationConfiguration, IDisposable
    {
        public CallResult CallResult
        {
            get {return m_CallResult;}
        }
        #region IDisposable Support
        private bool m_Disposed;
        /// <summary>
        /// Starts as a fresh instance, ClearErrors swaps in a new one, and after Dispose it is
        /// null, so the CallResult property then returns null.
        /// </summary>
        protected CallResult m_CallResult = new CallResult(); 
        protected IA5ServerContext m_ServerContext;

        /// <summary>
        /// Records every session created by Session so Dispose can release them; entries are only
        /// removed by Dispose.
        /// </summary>
        protected List<XBasicSession> m_XbasicSessions = new List<XBasicSession>();

        internal A5INETApplicationConfiguration(IA5ServerContext ServerContext)
        {
            m_ServerContext = ServerContext;
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is skipped, so Dispose(false) does not run a
            // second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each read builds a new XBasicSession(-1, true) and records it, so two reads give two
        /// distinct sessions, and both stay alive until Dispose.
        /// </summary>
        protected XBasicSession Session
        {
            get {
                XBasicSession S;

                S= new XBasicSession(-1, true);
                m_XbasicSessions.Add(S);
                return S;
            }
        }
        /// <summary>
        /// When Disposing is true, tracked sessions are disposed and the list is cleared. When
        /// called from the finalizer (false), only the references are dropped. The m_Disposed flag
        /// makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool Disposing)
        {
            if (!this.m_Disposed)
            {
                if (Disposing)
                {
                    foreach (XBasicSession S in m_XbasicSessions)
                    {
                        if (S != null)
                            S.Dispose();
                    }

                    m_XbasicSessions.Clear();
                }
                m_CallResult = null;
                m_ServerContext = null;
                this.m_Disposed = true;
            }
        }

        ~A5INETApplicationConfiguration()
        {
            Dispose(false);
        }
        protected void ClearErrors()
        {
            m_CallResult = new CallResult();
        }
        #endregion
        #region IA5ApplicationConfiguration Support
        public string GetConstant(string Name)
        {
            return "";
        }

        public string GetAlphaDAOConnectionString(string Name)
        {
            return "";
        }

        public string GetADOConnectionString(string Name)
        {
            return "";
        }

        public string GetStorageConnectionString(string Name)
        {
            return "";
        }

        public string GetAlphaConstant(string Name)
        {
            return "";
        }
        #endregion
    }
}
