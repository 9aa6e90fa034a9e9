/*
 * Opens and closes server connections and makes SOAP calls to an authentication web service.
 * Connect and Disconnect load preferences on first use and cache them in a field. Connect copies
 * the timeout and tracing settings from those preferences into the options before calling the
 * client service. It then announces the new connection on the message hub, or disconnects again if
 * cancellation was requested in the meantime. DoDisconnect is the shared teardown and publishes
 * the disconnected state. CallWebService builds a SOAP envelope, posts it, and turns the inner
 * text of the reply into a WebServiceResponse; failures while reading or parsing the reply come
 * back as an error response.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
	public class ConnectionHelper
	{
		private readonly IMessageHub messageHub;

		private readonly IPreferencesService preferencesService;

		private readonly IClientService clientService;

		/// <summary>
		/// Loaded on the first Connect or Disconnect and reused afterwards; nothing here reloads
		/// it.
		/// </summary>
		private Services.Models.Preferences.Preferences preferences;

		private IContext context;

		public ConnectionHelper(IMessageHub messageHub, IPreferencesService preferencesService, IClientService clientService, IContext context)
		{
			this.messageHub = messageHub;
			this.preferencesService = preferencesService;
			this.clientService = clientService;
			this.context = context;
		}

		public async Task Connect(ConnectionOptions currentOptions, CancellationToken cancellationToken)
		{
			if (preferences == null)
			{
				await LoadPreferences();
			}
			currentOptions.TimeoutSeconds = preferences.TimeoutSeconds;
			// Tracing is on only for the Full logging level.
			currentOptions.IsTracingEnabled = preferences.Logging == LoggingType.Full;
			await clientService.Connect(currentOptions, cancellationToken);
			// Cancellation is checked after the client connect returns. A cancelled attempt is
			// torn down without logout and publishes no ConnectionChanged message.
			if (cancellationToken.IsCancellationRequested)
			{
				await clientService.Disconnect(logoutNeeded: false);
			}
			else
			{
				// Listeners first learn that the connection is up, then receive a refresh request
				// for this connection id.
				messageHub.Publish(new ConnectionChanged
				{
					IsConnected = true
				});
				messageHub.Publish(new ConnectionChangeRequested
				{
					Action = ConnectionAction.Refresh,
					ConnectionId = currentOptions.Id
				});
			}
		}

		public WebServiceResponse CallWebService(ConnectionOptions currentOptions, string operationName, string fields)
		{
			string serviceName = "ADFS";
			if (currentOptions.Type == AuthenticationType.OKTA)
			{
				serviceName = "OKTA";
			}
			string uri = "https://" + currentOptions.Host + "/brasarioWS/" + serviceName + "_webservice.php";
			if (!currentOptions.IsSecure)
			{
				uri = "http://" + currentOptions.Host + "/brasarioWS/" + serviceName + "_webservice.php";
			}
			XmlDocument soapEnvelopeXml = CreateSoapEnvelope(operationName, fields);
			HttpWebRequest webRequest = CreateWebRequest(uri, "http://tempuri.org/search");
			InsertSoapEnvelopeIntoWebRequest(soapEnvelopeXml, webRequest);
			// The asynchronous request is started and then waited on, so this method blocks the
			// calling thread until the response arrives.
			IAsyncResult asyncResult = webRequest.BeginGetResponse(null, null);
			asyncResult.AsyncWaitHandle.WaitOne();

			try
			{
				var soapResult = string.Empty;
				// Errors from EndGetResponse, such as HTTP error statuses, and errors from parsing
				// both land in the catch below.
				using (var response = webRequest.EndGetResponse(asyncResult))
				{
					using (var rd = new StreamReader(response.GetResponseStream()))
						soapResult = rd.ReadToEnd();
				}
				return DeserializeInnerSoapObject<WebServiceResponse>(soapResult);
			}
			catch (Exception ex)
			{
				return new WebServiceResponse
				{
					IsError = true,
					ErrorMessage = ex.Message
				};
			}
		}
		/// <summary>
		/// Parses the reply, takes the joined text of all its nodes, and deserializes that text as
		/// XML for T. This works only when the text content of the reply is itself a serialized T.
		/// </summary>
		private static T DeserializeInnerSoapObject<T>
			(string soapResponse)
		{
			XmlDocument doc = new XmlDocument();
			// A null resolver keeps the parser from fetching external resources that the reply
			// refers to.
			doc.XmlResolver = null;
			doc.LoadXml(soapResponse);

			var xmlString = doc.InnerText;
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

			using (StringReader textReader = new StringReader(xmlString))
			{
				return (T)xmlSerializer.Deserialize(textReader);
			}
		}

		/// <summary>
		/// Loads preferences first if needed, although the teardown itself does not read them.
		/// </summary>
		public async Task Disconnect()
		{
			if (preferences == null)
			{
				await LoadPreferences();
			}
			await DoDisconnect();
		}

		/// <summary>
		/// Unlike the cancelled-connect path, this publishes IsConnected = false once the client
		/// disconnect completes.
		/// </summary>
		public async Task DoDisconnect(bool logoutNeeded = true)
		{
			await clientService.Disconnect(logoutNeeded);
			messageHub.Publish(new ConnectionChanged
			{
				IsConnected = false
			});
		}

		private async Task LoadPreferences()
		{
			preferences = await preferencesService.Load();
		}

		private static HttpWebRequest CreateWebRequest(string url, string action)
		{
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
			webRequest.Headers.Add("SOAPAction", action);
			webRequest.ContentType = "text/xml;charset=\"utf-8\"";
			webRequest.Accept = "text/xml";
			webRequest.Method = "POST";
			return webRequest;
		}

		private static XmlDocument CreateSoapEnvelope(string operationName, string fields)
		{
			XmlDocument soapEnvelope = new XmlDocument();
			// operationName and fields are joined into the body without escaping, so fields must
			// already be a well-formed XML fragment or LoadXml throws.
			soapEnvelope.LoadXml(
								@"<soap:Envelope xmlns:xsi =""http://www.w3.org/2001/XMLSchema-instance""
                                xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
                                xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                                <soap:Body>" + $"<{operationName} xmlns='http://tempuri.org/'>{fields}</{operationName}>" + @"</soap:Body>
                                </soap:Envelope>");
			return soapEnvelope;
		}

		private static void InsertSoapEnvelopeIntoWebRequest(XmlDocument soapEnvelopeXml, HttpWebRequest webRequest)
		{
			using (Stream stream = webRequest.GetRequestStream())
			{
				// Saving into the request stream writes the body, and disposing the stream
				// finishes the upload before the response is requested.
				soapEnvelopeXml.Save(stream);
			}
		}
	}
}
