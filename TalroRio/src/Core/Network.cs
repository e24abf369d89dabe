/*
 * Sends the launcher's HTTP requests with RestSharp and reports failures on the main window's
 * status label instead of throwing. Get fetches a URL and parses the body as XML, while Post sends
 * parameters to an action under Settings.Address and parses the body as a JSON object. Both return
 * false on failure and hand the parsed result back through an out parameter. Settings.MainWindow
 * must be set before either is called.
 */
using System.Net;
using System.Windows;
using System.Xml;
using Newtonsoft.Json;
using TalroRio.Enums;
using RestSharp;
using RestSharp.Authenticators;
using JSON = System.Json.JsonObject;
using JA = System.Json.JsonArray;

namespace TalroRio.Core
{
    internal class Network
    {
        /// <summary>
        /// Returns false with doc set to null when the request does not complete or the body is not
        /// well-formed XML; Settings.GetRemotes tests doc for null.
        /// </summary>
        public static bool Get(string url, out XmlDocument doc)
        {
            var client = new RestClient(url);
            var request = new RestRequest(Method.GET);

            var response = client.Execute(request);

            if(response.ResponseStatus != ResponseStatus.Completed)
            {
                Settings.MainWindow.UpdateLabels(Settings.MainWindow.statuslbl, "Unable to connect to login server. Ensure you are connected to the internet.");
                doc = null;
                return false;
            }

            doc = new XmlDocument();
            try
            {
                doc.LoadXml(response.Content);
            }
            catch (XmlException)
            {
                Settings.MainWindow.UpdateLabels(Settings.MainWindow.statuslbl, "Unable to connect to login server. Ensure you are connected to the internet.");
                doc = null;
                return false;
            }

            return true;
        }

       

        /// <summary>
        /// Each parameter is added as given, so its ParameterType decides where it goes in the
        /// request.
        /// </summary>
        public static bool Post(string action, RestParameter[] parameters, out JSON json)
        {
            var client = new RestClient(Settings.Address);
            var request = new RestRequest(action, Method.POST);

            foreach (var parameter in parameters)
            {
                request.AddParameter(parameter);
            }

            // Starts as null, so the non-completed branches leave it null until the status check
            // below replaces it.
            json = null;


            var response = client.Execute(request);

            // Each non-completed status shows its own coded message, but the status check after
            // the switch then overwrites the label with the offline notice.
            switch (response.ResponseStatus)
            {
                case ResponseStatus.None:
                    Settings.MainWindow.UpdateLabels(Settings.MainWindow.statuslbl,
                        "[ERR_7] ERROR: Unable to validate username and password. Ensure you are connected to the internet.");
                    break;
                case ResponseStatus.Error:
                    Settings.MainWindow.UpdateLabels(Settings.MainWindow.statuslbl,
                        "[ERR_5] ERROR: Unable to validate username and password. Ensure you are connected to the internet.");
                    break;
                case ResponseStatus.TimedOut:
                    Settings.MainWindow.UpdateLabels(Settings.MainWindow.statuslbl,
                        "[ERR_6] ERROR: Unable to validate username and password. Ensure you are connected to the internet.");
                    break;
                case ResponseStatus.Aborted:
                    Settings.MainWindow.UpdateLabels(Settings.MainWindow.statuslbl,
                        "[ERR_4] ERROR: Unable to validate username and password. Ensure you are connected to the internet.");
                    break;
                case ResponseStatus.Completed:
                    try
                    {
                        // A body that parses as JSON but not as an object makes the cast throw,
                        // which lands in the same catch.
                        json = (JSON)JSON.Parse(response.Content);
                    }
                    catch
                    {
                        Settings.MainWindow.UpdateLabels(Settings.MainWindow.statuslbl,
                            "ERROR: Unable to validate username and password. Ensure you are connected to the internet.");
                        json = new JSON {{"error", "[ERR_ERR_ERR_ERR_ERR]"}};
                        return false;
                    }
                    break;
            }

            // A failed request marks the launcher offline. Later tasks test Settings.Connected and
            // skip network work, and Play then launches without version checks.
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                Settings.Connected = false;
                json = new JSON {{"error", "[ERR_ERR_ERR_ERR_ERR]"}};
                Settings.MainWindow.UpdateLabels(Settings.MainWindow.statuslbl,
                    "You are playing in offline mode. Press Play to launch the client.");
                return false;
            }

            return true;
        }
  }

    public static class WebClientExt
    {
        /// <summary>
        /// Reports every URL as existing without contacting it.
        /// </summary>
        public static bool Exists(this System.Net.WebClient client, string url)
        {
            return true;
        }
    }
}
