using System;
using System.Globalization;
using System.Linq;

namespace A5INETServerIntegration
{
    /// <summary>
    /// Abstract class to enclose configuration string management.
    /// </summary>
    public abstract class A5ApplicationConfiguration : IDisposable
    {
        /// <summary>
        /// Abstract base for named settings: every getter maps a category prefix onto
        /// GetConfigurationString, which subclasses implement.
        /// </summary>
        protected A5ApplicationConfiguration() { }

        /// <summary>
        /// Gets any Alpha constants (@CONSTANTS.) used in ADO.net.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <returns></returns>
        public string GetConstant(string Name)
        {
            // User constants live under "Alpha.UserSetting"; system values read by the properties
            // below use "Alpha.SystemSetting" through GetAlphaConstant.
            return GetConfigurationString("Alpha.UserSetting", Name);
        }

        /// <summary>
        /// Gets any Alpha DAO connection strings.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <returns></returns>
        public string GetAlphaDAOConnectionString(string Name)
        {
            return GetConfigurationString("Alpha.DAO", Name);
        }

        /// <summary>
        /// Gets any ADO.net connection strings used in ADO.net.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <returns></returns>
        public string GetADOConnectionString(string Name)
        {
            return GetConfigurationString("Alpha.ADO", Name);
        }

        /// <summary>
        /// Looks up named storage connection strings under "Alpha.Storage", the kind of value the
        /// session context uses for session file storage.
        /// </summary>
        public string GetStorageConnectionString(string Name)
        {
            return GetConfigurationString("Alpha.Storage", Name);
        }

        /// <summary>
        /// Gets any SSRS connection strings (@SSRSCONNECTIONS.).
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <returns></returns>
        public string GetSSRSConnectionString(string Name)
        {
            return GetConfigurationString("Alpha.SSRSConnection", Name);
        }

        /// <summary>
        /// Shared lookup for system settings such as Subscription, Account and Deployment; returns
        /// null when the setting isn't found.
        /// </summary>
        public string GetAlphaConstant(string Name)
        {
            return GetConfigurationString("Alpha.SystemSetting", Name);
        }

        /// <summary>
        /// Get the Subscription
        /// </summary>
        public string Subscription
        {
            get { return GetAlphaConstant("Subscription"); }
        }

        /// <summary>
        /// Get the Account
        /// </summary>
        public string Account
        {
            get { return GetAlphaConstant("Account"); }
        }

        /// <summary>
        /// Get the Application Name
        /// </summary>
        public string Application
        {
            get { return GetAlphaConstant("Application"); }
        }

        /// <summary>
        /// Get the Server Product
        /// </summary>
        public abstract string ServerProduct { get; }

        /// <summary>
        /// Get the Deployment Name
        /// </summary>
        public string Deployment
        {
            get { return GetAlphaConstant("Deployment"); }
        }

        /// <summary>
        /// Get the IIS Site Name
        /// </summary>
        public string WebSite
        {
            get { return GetAlphaConstant("WebSite"); }
        }

        /// <summary>
        /// Get the Application Build Version
        /// </summary>
        public int ApplicationVersion
        {
            // Returns -1 when the setting is missing; TryParse resets the value to 0 on failure,
            // so unparseable text gives 0.
            get { string input = GetAlphaConstant("ApplicationVersion"); int version = -1; if (input != null) int.TryParse(input, out version); return version; }
        }

        /// <summary>
        /// Get the Application Publication Date
        /// </summary>
        public DateTime ApplicationPublicationDate
        {
            get
            {
                string date = GetAlphaConstant("ApplicationPublicationDate");
                // A missing or malformed setting returns the current UTC time, not a sentinel, so
                // callers can't tell it from a real value.
                DateTime convertedDate = DateTime.UtcNow;
                if (!string.IsNullOrWhiteSpace(date))
                {
                    // Requires exactly 17 digits, e.g. "20240102030405678" -> 2024-01-02
                    // 03:04:05.678; parse failures are swallowed and keep the fallback.
                    try { convertedDate = DateTime.ParseExact(date, "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture); } catch (Exception) { }
                }
                return convertedDate;
            }
        }

        /// <summary>
        /// Get the Application Deployment Date
        /// </summary>
        public DateTime ApplicationDeploymentDate
        {
            get
            {
                string date = GetAlphaConstant("ApplicationDeploymentDate");
                // Same fallback and 17-digit format as ApplicationPublicationDate.
                DateTime convertedDate = DateTime.UtcNow;
                if (!string.IsNullOrWhiteSpace(date))
                {
                    try { convertedDate = DateTime.ParseExact(date, "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture); } catch (Exception) { }
                }
                return convertedDate;
            }
        }

        /// <summary>
        /// Get a configuration string from whatever source
        /// </summary>
        /// <param name="Prefix">Configuration string prefix</param>
        /// <param name="Name">Configuration string name</param>
        /// <returns>The configuration string if found or NULL</returns>
        public abstract string GetConfigurationString(string Prefix, string Name);

        public abstract void Dispose();
    }
}
