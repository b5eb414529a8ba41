/*
 * Turns a launch link into CommadLineArgs by rewriting its comma-separated "key:value" pairs as
 * JSON and deserializing that text, and pulls the token out of an exe name. For example,
 * "proto:?macId:AB,hostDesc:PC" becomes {"macId":"AB","hostDesc":"PC"}.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace RPCWebOpener
{
    /// <summary>
    /// Reads what the web page launched the launcher with: a link "&lt;proto&gt;:?key:value,..." or an
    /// exe name "name_&lt;token&gt;.exe".
    /// </summary>
    public static class LaunchLink
    {
        /// <summary>
        /// The token of an exe name such as "ZaldaRio_abc123.exe", or an empty string.
        /// </summary>
        public static string GetRandomID(string exename)
        {
            string RandomID = string.Empty;
            //0:path, 1:randomid, 2: proto
            string[] exenameSegment = exename.Split(new char[] { '_' });
            // With no '_' in the name there is no token, and an empty string is returned.
            if (exenameSegment.Length > 1)
            {
                if (!string.IsNullOrEmpty(exenameSegment[1]))
                {
                    // Only the second '_' segment is used, cut at its first '.', so
                    // "ZaldaRio_abc123.exe" gives "abc123".
                    RandomID = exenameSegment[1].Split(new char[] { '.' })[0];
                    Log.WriteErrorLog("Random ID  :" + RandomID);
                }
                else
                    Log.WriteErrorLog("Random ID not Exist");
            }
            else
            {
                Log.WriteErrorLog("Random ID not Exist - 1");
            }
            return RandomID;
        }

        /// <summary>
        /// The link must contain a '?'. Only the text between the first '?' and any second '?' is
        /// parsed, split on commas into pairs.
        /// </summary>
        public static CommadLineArgs ParseLink(string link)
        {
            //encoded parameter
            string RemPCCommand = link.Split(new char[] { '?' })[1];
            string[] commandLineString = RemPCCommand.Split(new char[] { ',' });
            return CommandLineArgToJsonObject(commandLineString);
        }

        public static CommadLineArgs CommandLineArgToJsonObject(string[] CmdLineArray)
        {
            CommadLineArgs CmdLineArgs = new CommadLineArgs();
            try
            {
                string jsonstring = string.Empty;
                List<string> list = new List<string>(CmdLineArray);
                jsonstring = jsonstring + "{";
                list.ForEach(x =>
                {
                    jsonstring = jsonstring + GetItemandValue(x);
                });
                // Drops the comma left by the last pair, so an input with no usable pair yields
                // "{}".
                jsonstring = jsonstring.TrimEnd(',');
                jsonstring = jsonstring + "}";
                try
                {
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    // If deserializing throws, the new object from above is returned with every
                    // property null.
                    CmdLineArgs = jss.Deserialize<CommadLineArgs>(jsonstring);

                }
                catch (Exception ex)
                {

                }


            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CommandLineArgToJsonObject : " + ex.ToString());
            }
            return CmdLineArgs;
        }

        private static string GetItemandValue(string item_value)
        {
            string JsonInString = string.Empty;
            string item = string.Empty;
            string value = string.Empty;
            string[] array_item_value = item_value.Split(new char[] { ':' });
            // Splitting on ':' keeps only the first two parts, so "a:b:c" gives key a and value b.
            // A pair with no colon gets an empty value.
            if (array_item_value.Length > 0)
                item = array_item_value[0];
            if (array_item_value.Length > 1)
                value = array_item_value[1];
            // Both parts are quoted and escaped as JSON strings; an empty key adds nothing.
            if (!string.IsNullOrEmpty(item))
                JsonInString = HttpUtility.JavaScriptStringEncode(item, true) + ":" + HttpUtility.JavaScriptStringEncode(value, true) + ",";


            return JsonInString;
        }
    }
}
