/*
 * Reads the current time from the NIST daytime service on TCP port 13, converts it to local time,
 * and compares it with the server clock. NistTime is the entry point: it calls GetNistTime at most
 * once per 10 seconds and otherwise ages the cached reading, held in static fields shared by every
 * caller. GetNistTime fetches the raw line and hands it to ConvertTimeServiceResponseToDateTime.
 * CanGetNistTime and the skew properties read NistTime, so each can trigger a network fetch and
 * can throw.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace DrasaFen
{
    // Usage:
    // bool b1 = TimeCheck.CanGetNistTime; // test if time can be obtained
    // DateTime NistTime = TimeCheck.NistTime;

    class TimeCheck
    {
        static protected DateTime LastCheckTime = DateTime.MinValue;
        /// <summary>
        /// Stays MinValue until the first successful fetch, which forces NistTime to query the
        /// server on its first call.
        /// </summary>
        static protected DateTime LastCheckValue = DateTime.MinValue;

        public static bool CanGetNistTime // test if time can be obtained
        {
            get
            {
                try
                {
                    // A successful read also refreshes the NistTime cache; any exception, from the
                    // network or from parsing, becomes false.
                    DateTime TestTime = NistTime;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public static double TimeSkewInSeconds
        {
            get
            {
                DateTime NistTime2 = NistTime;
                DateTime ServerTime = DateTime.Now;
                return (NistTime2 - ServerTime).TotalSeconds;
            }
        }

        public static double TimeSkewInMinutes
        {
            get
            {
                DateTime NistTime2 = NistTime;
                DateTime ServerTime = DateTime.Now;
                // Truncates toward zero: a skew of -150 s gives -2.5 and then -2 minutes.
                return Math.Truncate((NistTime2 - ServerTime).TotalSeconds / 60);
            }
        }

        public static double TimeSkewInHours
        {
            get
            {
                DateTime NistTime2 = NistTime;
                DateTime ServerTime = DateTime.Now;
                // Whole hours only: 5400 s gives 1.5, truncated to 1.
                return Math.Truncate((NistTime2 - ServerTime).TotalSeconds / 3600);
            }
        }
        
        private static DateTime ConvertTimeServiceResponseToDateTime(
          string serverResponse, bool convertToLocalTime = true)
        {
            DateTime time = DateTime.MinValue;
            //sample: 59736 16-03-16 19:20:13 00 0 0 922.2 UTC(NIST) *
            if (serverResponse.Length > 47 && serverResponse.Substring(38, 9).Equals("UTC(NIST)"))
            {
                int mjd = int.Parse(serverResponse.Substring(1, 5));
                int year = int.Parse(serverResponse.Substring(7, 2));
                int month = int.Parse(serverResponse.Substring(10, 2));
                int day = int.Parse(serverResponse.Substring(13, 2));
                int hour = int.Parse(serverResponse.Substring(16, 2));
                int minute = int.Parse(serverResponse.Substring(19, 2));
                int second = int.Parse(serverResponse.Substring(22, 2));

                // The MJD picks the century: for the sample, 59736 exceeds 51544, so year 16
                // becomes 2016.
                if (mjd > 51544) // must add a century... not pretty way to do this but works 2000 AD or later
                    year += 2000;
                else
                    year += 1999;

                // The new DateTime has Kind Unspecified, which ToLocalTime treats as UTC.
                time = new DateTime(year, month, day, hour, minute, second);

                if (convertToLocalTime)
                {
                    time = time.ToLocalTime();
                }
            }
            else
            {
                throw new Exception(serverResponse);
            }

            return time;
        }


        static private DateTime GetNistTime()
        {
            string recvBuf = string.Empty;

            int retryCnt = 5;

            // Only empty reads are retried, up to five times with 100 ms pauses. A failed
            // connection or a receive timeout throws straight out of the loop.
            while (string.IsNullOrEmpty(recvBuf) && retryCnt > 0)
            {
                using (TcpClient tcpClient = new TcpClient("time.nist.gov", 13))
                {
                    tcpClient.ReceiveTimeout = 500;
                    using (StreamReader sr = new StreamReader(tcpClient.GetStream()))
                    {
                        recvBuf = sr.ReadToEnd();
                        sr.Close();
                    }

                    if (string.IsNullOrEmpty(recvBuf))
                    {
                        System.Threading.Thread.Sleep(100); // try again in 100ms
                        retryCnt--;
                    }
                    else
                    {
                        try
                        {
                            DateTime RetVal = ConvertTimeServiceResponseToDateTime(recvBuf);
                            return RetVal;
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
            }

            throw new Exception("Time service not available.");
        }


        private static DateTime BullshitNistTime()
        {
            DateTime RetVal = DateTime.MinValue;

            var request = (HttpWebRequest)WebRequest.Create("http://nist.time.gov/actualtime.cgi?lzbc=siqm9b");

            request.Method = "GET";
            request.Accept = "text/html, application/xhtml+xml, */*";
            request.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; Trident/6.0)";
            request.ContentType = "application/x-www-form-urlencoded";
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            request.Timeout = 500;

            var response = (HttpWebResponse)request.GetResponse();
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var receiveStream = response.GetResponseStream();
                var readStream = new StreamReader(receiveStream);
                string data = readStream.ReadToEnd();

                // Takes the value of the first time="..." attribute in the page; an empty match
                // makes Convert.ToInt64 throw FormatException.
                string serverEpoch = Regex.Match(data, @"(?<=\btime="")[^""]*").Value;

                // Dividing by 1000 reads the value as microseconds since 1970: 1458156013000000
                // becomes 1458156013000 ms.
                double serverMillisenconds = Convert.ToInt64(serverEpoch) / 1000.0;
                RetVal = new DateTime(1970, 1, 1).AddMilliseconds(serverMillisenconds).ToLocalTime();

                return RetVal;
            }
            throw new Exception("Unable to get current time from NIST server.");
        }

        public static DateTime NistTime
        {
            get
            {
                TimeSpan TimeTest = DateTime.Now - LastCheckTime;

                // Within 10 s of the last fetch, the cached reading is aged by local elapsed time.
                // If it was fetched at local time T, a call at T+4 s returns the cached NIST time
                // plus 4 s.
                if ((TimeTest.TotalSeconds < 10) && LastCheckValue > DateTime.MinValue) // check once every 10 sec
                {
                    return LastCheckValue + (DateTime.Now - LastCheckTime);
                }


                // If GetNistTime throws, the cache fields are left as they were.
                DateTime RetVal = GetNistTime();
                LastCheckValue = RetVal;
                LastCheckTime = DateTime.Now;

                return RetVal;
            }
        }
    }
}
