/*
 * Holds one text substitution on a load script. When it is enabled, every occurrence of Key is
 * replaced with the session id, the user name or the fixed String, as chosen by Type.
 */
using System;
using System.Globalization;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    public class SetScriptmodifier
    {
        public enum ReplaceType
        {
            SessionId,
            UserName,
            String
        }

        public bool Enable { get; set; }
        public string Key { get; set; }
        public ReplaceType Type { get; set; }
        public string String { get; set; }

        public SetScriptmodifier()
        {
            Key = string.Empty;
            String = string.Empty;
        }

        public void Modify(ref string script, int sessionId, string username)
        {
            if (!Enable)
            {
                return;  
            }

            string value;
            switch (Type)
            {
                case ReplaceType.SessionId:
                    // Invariant culture keeps the number free of locale formatting.
                    value = sessionId.ToString(CultureInfo.InvariantCulture);
                    break;
                case ReplaceType.String:
                    value = String;
                    break;
                case ReplaceType.UserName:
                    var domParts = username.Split('\\');
                    value = domParts[domParts.Length - 1];
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            script = script.Replace(Key, value);
        }
    }
}
