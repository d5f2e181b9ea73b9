/*
 * Registers a remote debugger session by picking a random five-digit PIN that XBasicSession does
 * not already know, hashing the application name with that PIN into a hex key, and registering key
 * and PIN together before returning the key.
 */
using A5DotNetReentry;
using WelsaRex;
using System;
using System.IO;
using System.Runtime;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Services;

namespace Evbero
{
    public class A5RemoteDebugger
    {
        static RNGCryptoServiceProvider Rng = new();
        static object pinLock = new();
        const int MAX_PIN_RETRIES = 128;

        public static string AgentDebugRegister(string applicationName)
        {
            string registrationKey;
            byte[] randomNumber = new byte[4];

            int retryCount = 0;

            string debuggerCode;
            int debuggerPin;

            // Generate a random pin to serve as the pool lookup key
            lock (pinLock)
            {
                // Draws PINs until the lookup comes back blank, giving up after MAX_PIN_RETRIES
                // attempts; the shared lock keeps concurrent callers from running this search at
                // the same time.
                do
                {
                    Rng.GetBytes(randomNumber);
                    // Modulo maps the random uint into 0..99999, so 4294967295 yields 67295.
                    debuggerPin = (Int32)(BitConverter.ToUInt32(randomNumber, 0) % 100000);

                    debuggerCode = XBasicSession.RemoteDebuggerIdLookup(debuggerPin);

                    retryCount++;
                } while (!String.IsNullOrWhiteSpace(debuggerCode) && (retryCount < MAX_PIN_RETRIES));
            }

            if (retryCount >= MAX_PIN_RETRIES)
            {
                throw new ApplicationException("Not able to generate unique PIN.");
            }

            // Calculate hashed value to serve as link to the debugger
            string pinKey = $"{debuggerPin.ToString("D5").Replace("-", "")}";
            // The hashed text is the name followed by the zero-padded PIN, so PIN 42 with name App
            // hashes "App00042".
            using (MemoryStream stringInMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(applicationName + pinKey)))
            {
                using (SHA256Cng sha256CngAlgorithm = new SHA256Cng())
                {
                    // Hex output with dashes stripped gives 64 uppercase characters.
                    registrationKey = BitConverter.ToString(sha256CngAlgorithm.ComputeHash(stringInMemoryStream)).Replace("-", "");
                }
            }

            // Register both in the pool
            XBasicSession.RemoteDebuggerRegisterPin(registrationKey, debuggerPin);

            return registrationKey;
        }
    }
}
