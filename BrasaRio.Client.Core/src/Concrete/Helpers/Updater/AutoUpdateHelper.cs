using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using Serilog;

namespace BrasaRio.Client.Core.Concrete.Helpers.Updater
{
    public class AutoUpdateHelper
    {
        public bool Mandatory;
        public bool RunUpdateAsAdmin = true;
        private readonly IUiPreferencesService uiPreferencesService;
        private UiPreferences uiPreferences;
        private readonly IMessageHub messageHub;
        private readonly ILogger logger;

        internal string ChangelogURL;
        internal string DownloadUrl;
        internal string InstallerArgs;
        internal string Checksum;
        internal string HashingAlgorithm;
        internal Version CurrentVersion;

        public string DownloadPath;
        public string AppCastUrl;
        public string HttpUserAgent;

        public bool ReportErrors;

        public IWebProxy Proxy;

        public AutoUpdateHelper(ILogger logger, IMessageHub messageHub, IUiPreferencesService uiPreferencesService)
        {
            this.uiPreferencesService = uiPreferencesService;
            this.messageHub = messageHub;
            this.logger = logger;
        }

        public async Task<bool> CheckAvailableUpdateAsync()
        {
            string appCast = ConfigurationManager.AppSettings["AutoUpdateLink"];

            Assembly mainAssembly = Assembly.GetEntryAssembly();
            //this makes the outputted version always be English (US): otherwise, changing languages can break the comparison
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("en");

            if (string.IsNullOrEmpty(appCast))
            {
                logger.Error("AutoUpdateLink is empty");
                return false;
            }

            try
            {
                this.uiPreferences = await this.uiPreferencesService.Load();
                if (this.CanLoadUpdates(appCast))
                {
                    if (this.uiPreferences.SkipVersion?.CompareTo(this.CurrentVersion) == 0)
                        return false;

                    if (mainAssembly?.GetName().Version.CompareTo(this.CurrentVersion) < 0)
                        return true;
                }
            }
            catch (Exception e)
            {
                this.logger.Error(e, $"Error in checking file {appCast}");
                return false;
            }

            return false;
        }

        public void SaveSkipVersion()
        {
            this.uiPreferences.SkipVersion = this.CurrentVersion;
            this.uiPreferencesService.Save(this.uiPreferences);
        }

        public void ExitProcess()
        {
            this.Exit();
        }

        private bool CanLoadUpdates(string appCast, Assembly myAssembly = null)
        {
            this.AppCastUrl = appCast;

            WebRequest webRequest = WebRequest.Create(this.AppCastUrl);
            webRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

            if (this.Proxy != null)
                webRequest.Proxy = this.Proxy;

            Uri myUri = new Uri(appCast);
            WebResponse webResponse;
            try
            {
                if (myUri.Scheme.Equals(Uri.UriSchemeHttp) || myUri.Scheme.Equals(Uri.UriSchemeHttps))
                {
                    HttpWebRequest httpWebRequest = (HttpWebRequest)webRequest;
                    httpWebRequest.UserAgent = this.GetUserAgent();
                    webResponse = httpWebRequest.GetResponse();
                }
                else
                {
                    webResponse = webRequest.GetResponse();
                }
            }
            catch (Exception e)
            {
                this.messageHub.Publish(new ShowNotificationRequested
                {
                    Message = CoreTerms.AutoUpdate_Message_UpdateCheckFailed,
                    Title = CoreTerms.AutoUpdate_Title_UpdateError,
                    Type = NotificationType.Error
                });
                this.logger.Error(e, "Error in creating webResponse ");
                return false;
            }

            using (Stream appCastStream = webResponse.GetResponseStream())
            {
                if (appCastStream != null)
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    try
                    {
                        xmlDocument.Load(appCastStream);
                        XmlNodeList appCastItems = xmlDocument.SelectNodes("item");
                        UpdateInfoEventArgs args = new UpdateInfoEventArgs();

                        if (appCastItems != null)
                        {
                            foreach (XmlNode item in appCastItems)
                            {
                                XmlNode appVersion = item.SelectSingleNode("version");
                                if (appVersion != null)
                                {
                                    this.CurrentVersion = new Version(appVersion.InnerText);
                                }
                                else
                                {
                                    webResponse.Close();
                                    return false;
                                }

                                args.CurrentVersion = this.CurrentVersion;
                                XmlNode appChangelog = item.SelectSingleNode("changelog");
                                args.ChangelogURL = appChangelog?.InnerText;
                                XmlNode appUrl = item.SelectSingleNode("url");
                                args.DownloadURL = appUrl?.InnerText;
                                if (this.Mandatory.Equals(false))
                                {
                                    Boolean.TryParse(item.SelectSingleNode("mandatory")?.InnerText, out this.Mandatory);
                                }
                                args.Mandatory = this.Mandatory;
                                XmlNode appArgs = item.SelectSingleNode("args");
                                args.InstallerArgs = appArgs?.InnerText;
                                XmlNode appChecksum = item.SelectSingleNode("checksum");
                                if (appChecksum != null)
                                {
                                    args.HashingAlgorithm = appChecksum.Attributes?["algorithm"]?.InnerText;
                                    args.Checksum = appChecksum?.InnerText;
                                }
                            }
                        }

                        if (args.CurrentVersion == null || string.IsNullOrEmpty(args.DownloadURL))
                        {
                            webResponse.Close();
                            if (this.ReportErrors)
                            {
                                this.messageHub.Publish(new ShowNotificationRequested
                                {
                                    Message = CoreTerms.AutoUpdate_Message_UpdateCheckFailed,
                                    Title = CoreTerms.AutoUpdate_Title_UpdateError,
                                    Type = NotificationType.Error
                                });
                                this.logger.Error("Error because args.CurrentVersion == null || string.IsNullOrEmpty(args.DownloadURL) ");
                                return false;
                            }
                            else
                            {
                                return false;
                            }
                        }

                        this.CurrentVersion = args.CurrentVersion;
                        this.ChangelogURL = args.ChangelogURL = this.GetURL(webResponse.ResponseUri, args.ChangelogURL);
                        this.DownloadUrl = args.DownloadURL = this.GetURL(webResponse.ResponseUri, args.DownloadURL);
                        this.InstallerArgs = args.InstallerArgs ?? string.Empty;
                        this.HashingAlgorithm = args.HashingAlgorithm ?? "MD5";
                        this.Checksum = args.Checksum ?? string.Empty;
                        webResponse.Close();
                        return true;
                    }
                    catch (Exception x)
                    {
                        this.logger.Error(x, "Error in parsing webResponse ");
                        webResponse.Close();
                        return false;
                    }
                }

                this.logger.Error("Error in appCastStream != null");
                webResponse.Close();
                return false;
            }
        }

        private string GetURL(Uri baseUri, string url)
        {
            if (!string.IsNullOrEmpty(url) && Uri.IsWellFormedUriString(url, UriKind.Relative))
            {
                Uri uri = new Uri(baseUri, url);
                if (uri.IsAbsoluteUri)
                    url = uri.AbsoluteUri;
            }

            return url;
        }

        private void Exit()
        {
            var myProcess = Process.GetCurrentProcess();
            foreach (var process in Process.GetProcessesByName(myProcess.ProcessName))
            {
                string checkPath;
                try
                {
                    checkPath = process.MainModule?.FileName;
                }
                catch (System.ComponentModel.Win32Exception x)
                {
                    this.logger.Error(x, $"Error in closing process ");
                    continue;
                }

                if (process.Id != myProcess.Id)
                {
                    if (myProcess.MainModule?.FileName == checkPath)
                    {
                        if (process.CloseMainWindow())
                        {
                            process.WaitForExit((int)TimeSpan.FromSeconds(10).TotalMilliseconds);
                        }
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                    }
                }
            }
            Environment.Exit(0);
        }

        internal string GetUserAgent()
        {
            if (!string.IsNullOrEmpty(this.HttpUserAgent))
                return this.HttpUserAgent;

            return "BrasaRioClient";
        }

    }

    public class MyWebClient : WebClient
    {
        public Uri ResponseUri;
        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            WebResponse response = base.GetWebResponse(request, result);
            ResponseUri = response.ResponseUri;
            return response;
        }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }
        public string DownloadURL { get; set; }
        public string ChangelogURL { get; set; }
        public Version CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public bool Mandatory { get; set; }
        public string InstallerArgs { get; set; }
        public string Checksum { get; set; }
        public string HashingAlgorithm { get; set; }
    }
}
