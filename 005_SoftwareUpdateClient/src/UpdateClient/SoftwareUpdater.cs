using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace UpdateClient
{
    public static class SoftwareUpdater
    {
        /// <summary>
        /// Asks the update service whether this device needs a new version, sending its id and
        /// the software group and version of its config file. The service answers key=value
        /// lines: NewVersionRequired (1 or 0), and for a new version UpdateURL (where the update's
        /// zip is), Description and Version. A failure comes back in exception, never thrown.
        /// </summary>
        public static void NewVersionRequired(string deviceId, string serviceUrl, out bool isNewVersion, out string updateUrl,
            out string description, out string version, out Exception exception)
        {
            isNewVersion = false;
            updateUrl = "";
            description = "";
            version = "";
            exception = null;
            try
            {
                string url = string.Format("{0}?DeviceId={1}&SoftwareGroup={2}&Version={3}", serviceUrl, Uri.EscapeDataString(deviceId),
                    Uri.EscapeDataString(SoftwareUpdateConfigTxt.SoftwareGroup), Uri.EscapeDataString(SoftwareUpdateConfigTxt.Version));

                Dictionary<string, string> answer = new Dictionary<string, string>();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int index = line.IndexOf('=');
                        if (index > 0)
                            answer[line.Substring(0, index)] = line.Substring(index + 1);
                    }
                }

                string required;
                if (!answer.TryGetValue("NewVersionRequired", out required))
                    throw new Exception("The update service gave no answer");
                if (required == "1")
                {
                    updateUrl = answer["UpdateURL"];
                    description = answer["Description"];
                    version = answer["Version"];
                    isNewVersion = true;
                }
            }
            catch (Exception e)
            {
                isNewVersion = false;
                exception = e;
            }
        }
    }
}
