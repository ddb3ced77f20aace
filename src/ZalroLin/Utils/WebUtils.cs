/*
 * Provides WebClient downloads, either through a given proxy or with retries. It also checks
 * whether a network is available, builds a WebProxy from settings values, and appends a timestamp
 * parameter to URLs. The proxy that configureProxy returns is the kind the proxy download overload
 * and DownloadFileShow take, and DownloadFileShow hands all of its work to the form.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using NLog;
using ZalroLin.Updater;

namespace ZalroLin.Utils
{
    public class WebUtils
    {
        static Logger logger = LogManager.GetCurrentClassLogger();

        public static void DownloadFile(string fileUrl, string dest, WebProxy wProxy)
        {
            using (WebClient client = new WebClient())
            {
                client.Proxy = wProxy;
                logger.Debug("DownloadFile: {0} -> {1}", fileUrl, dest);
                client.DownloadFile(fileUrl, dest);
            }
        }

        /// <summary>
        /// Keeps trying until it has made at least retryNum attempts and timeoutSeconds have
        /// passed, with no pause between attempts, and then throws the last error. If retryNum is 0
        /// or less, it returns without downloading.
        /// </summary>
        public static void DownloadFile(string fileUrl, string dest, int retryNum, int timeoutSeconds)
        {
            if (retryNum > 0)
            {
                DateTime start = System.DateTime.Now;
                DateTime now = start; TimeSpan executionTime = now - start;
                Exception lastError = null;
                // Example: with retryNum 3, timeoutSeconds 60 and each failure taking 5 s, elapsed
                // time reaches 60 after attempt 12 while i is 13. Both conditions then fail, so
                // the loop ends after twelve attempts.
                for (int i = 1; i <= retryNum || executionTime.TotalSeconds < timeoutSeconds; i++)
                {
                    logger.Debug("Tentativo di download n.{0}", i);
                    try
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.DownloadFile(fileUrl, dest);
                        }
                        return;
                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                        lastError = e;
                    }

                    now = System.DateTime.Now;
                    executionTime = now - start;
                }
                throw lastError;
            }
        }

        public static bool DownloadFileShow(string fileUrl, string dest, int downloadTimeout, IFormDownloadSupport aForm, WebProxy wProxy, bool withTimeStamp)
        {
            return aForm.StartDownload(fileUrl, dest, downloadTimeout, wProxy, withTimeStamp);
        }

        static public bool checkInternetConnection()
        {
            // Reports only whether some network interface is up; no server is contacted.
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Returns null when both flags are false. When only enableAuth is set, it returns a proxy
        /// that has credentials but no address.
        /// </summary>
        public static WebProxy configureProxy(bool enableServer, string server, string port, bool enableAuth, string username, string password)
        {
            WebProxy wProxy = null;
            if (enableServer)
            {
                logger.Info("Configurazione Proxy");
                wProxy = new WebProxy();
                String uri = server.Trim();
                if (port != null && port.Trim() != "")
                {
                    uri = uri + ":" + port.Trim();            //campo Port del Proxy 
                }
                // A server that already starts with "https" keeps that scheme.
                if (!uri.StartsWith("http"))
                {
                    uri = "http://" + uri;
                }
                logger.Info("Uri: " + uri);
                wProxy.Address = new Uri(uri);
            }

            if (enableAuth)
            {
                if (wProxy == null)
                {
                    wProxy = new WebProxy();
                }
                logger.Info("username: " + username);
                logger.Debug("password: " + (string.IsNullOrEmpty(password) ? "" : "****"));
                wProxy.Credentials = new NetworkCredential(username, password);     //campi username e password del proxy
            }
            return wProxy;
        }

        /// <summary>
        /// Synchronized makes concurrent calls run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string addTimeStamp(string url)
        {
            string numeroSeriale = "";
            if (url != null)
            {
                // If there is no '?' (-1) or the '?' is at position 0, "?ts=" is appended;
                // otherwise "&ts=" is used.
                if (url.IndexOf("?") <= 0)
                {
                    numeroSeriale = "?ts=" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                }
                else
                {
                    numeroSeriale = "&ts=" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                }
            }
            // The stamp is local time as 17 digits down to milliseconds. A null url comes back as
            // an empty string.
            return url + numeroSeriale;
        }

    }



}
