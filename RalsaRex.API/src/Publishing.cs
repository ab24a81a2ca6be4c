/*
 * Sends an OrbProfile to the publishing endpoint as a form POST and, when the server accepts it,
 * stores the server-assigned ID back into the profile. Publish builds "key=value" strings,
 * Tools.PostUrl splits them into form pairs and posts them, and the comma-separated reply decides
 * the result. Callers should treat the profile as modified, since ORBID changes on success.
 */
using System;
using System.Linq;

namespace RalsaRex.API
{
    public class Publishing
    {

        /// <summary>
        /// Every string field read here must be non-null, because each one is trimmed or lowercased
        /// before escaping. A null throws NullReferenceException out of Publish rather than
        /// returning false.
        /// </summary>
        public static bool Publish(OrbProfile config, out string message)
        {
            string[] data = new string[34];
            Exception exception;

            string result;

            // Values are percent-escaped, which also encodes any '=' inside them, so PostUrl's
            // split on '=' keeps key and value apart.
            data[0] = "name=" + Uri.EscapeDataString(config.Name.Trim());
            data[1] = "city=" + Uri.EscapeDataString(config.City.Trim());
            data[2] = "state=" + Uri.EscapeDataString(config.State.Trim());
            data[3] = "country=" + Uri.EscapeDataString(config.Country.Trim());
            data[4] = "description=" + Uri.EscapeDataString(config.Description.Trim());
            data[5] = "gridsquare=" + Uri.EscapeDataString(config.GridSquare.Trim());
            data[6] = "radioport=" + Uri.EscapeDataString(config.RadioServerPort.Trim());
            data[7] = "radio=" + Uri.EscapeDataString(config.RadioName.Trim());
            data[8] = "version=" + Uri.EscapeDataString(config.Version.Trim());
            data[9] = "audiotype=" + Uri.EscapeDataString(config.AudioType.Trim());
            data[10] = "audiodomain=" + Uri.EscapeDataString(config.AudioDomain.Trim());
            data[11] = "audioport=" + Uri.EscapeDataString(config.AudioPort.Trim());
            data[12] = "audioalias=" + Uri.EscapeDataString(config.AudioAlias.Trim());
            data[13] = "audioskype=" + Uri.EscapeDataString(config.AudioSkype.Trim());
            data[14] = "audiourl=" + Uri.EscapeDataString(config.AudioUrl.Trim());
            data[15] = "audiourltitle=" + Uri.EscapeDataString(config.AudioUrlTitle.Trim());
            data[16] = "publish=" + Uri.EscapeDataString(config.Publish.Trim());
            data[17] = "requirelogin=" + Uri.EscapeDataString(config.RequireLogin.Trim());
            data[18] = "apikey=" + config.APIKey;
            // The check value hashes the trimmed name concatenated with the untrimmed port and API
            // key, so any change to these three fields or their order changes the value sent.
            data[19] = "valid=" + Networking.Encryption.GetMD5(config.Name.Trim() + config.RadioServerPort + config.APIKey);

            // Slot 20 is left null; PostUrl skips null entries, so nothing is sent for it.
            data[21] = "noguests=" + Uri.EscapeDataString(config.GuestsCantRead.ToLower().Trim());
            data[22] = "slots=" + Uri.EscapeDataString(config.ReservedSlots.ToLower().Trim());
            data[23] = "domain=" + Uri.EscapeDataString(config.Domain.ToLower().Trim());
            data[24] = "rcfurl=" + Uri.EscapeDataString(config.RcfUrl.ToLower().Trim());
            data[25] = "shorturl=" + Uri.EscapeDataString(config.ShortUrl.ToLower()).Trim();

            data[26] = "useproxy=" + Uri.EscapeDataString(RCF.Extensions.ToInt(RCF.Extensions.ToBool(config.UseProxy)).ToString());
            data[27] = "proxyhost=" + Uri.EscapeDataString(config.ProxyHost.ToLower().Trim());
            data[28] = "proxyport=" + 4520;
            data[29] = "voip=" + Uri.EscapeDataString(config.UseVOIP.Trim());
            data[30] = "voipport=" + Uri.EscapeDataString(config.VOIPPort.Trim());
            data[31] = "txenabled=" + config.CanTX.Trim();
            data[32] = "clubmode=" + Uri.EscapeDataString(config.ClubMode.Trim());
            data[33] = "orbid=" + config.ORBID;
            if (Tools.PostUrl("https://api.ralsarex.com/v2/publish.php", data, out result, out exception))
            {
                // Example: a reply of "Updated,ID:42" splits into "Updated" and "ID:42", so the
                // call returns true and ORBID becomes "42".
                var parts = result.Split(new char[] { ',' }); // Response: "<result:String>,ID:" + config.ORBID.ToString (no quotes, so string it out when processing)
                if (parts[0].Contains("Updated"))
                {
                    message = result;
                    if (parts.Length > 1)
                    {
                        config.ORBID = parts[1].Replace("ID:", "").Trim();
                    }
                    return true;
                }
                else if (parts[0].Contains("Added"))
                {
                    message = result;
                    if (parts.Length > 1)
                    {
                        config.ORBID = parts[1].Replace("ID:", "").Trim();
                    }
                    return true;
                }
                else
                {
                    // A first part containing neither word, including any error text from the
                    // server, returns false with the raw reply as message.
                    message = result;
                    return false;
                }
            } else
            {
                // On a transport failure, the exception's Message is used in preference to the
                // generic text.
                if (exception != null)
                {
                    message = exception.Message;
                } else
                {
                    message = "Error in Publishing.Publish";
                }
                return false;
            }
        }

    }
}
