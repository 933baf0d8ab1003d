/*
 * Holds one key/value setting as a JSON token and infers a type from the text it is built from.
 * The constructor records that type. From then on, each assignment to Value is converted to it and
 * rejected with FormatException if it does not fit. Overwrite(true) lifts that lock, so the setter
 * picks the best-matching type instead. DescribeJsonType turns a type into a display label.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace Tools.Model
{
public class PropEntry
{
    public enum JsonType
    {
        JsonString,
        JsonInt,
        JsonFloat,
        JsonBool,
        JsonJson,
        JsonGarbage
    }

    // for supporting properties with the same key and different types !!!! :(
    private readonly JsonType? _originalType;

    private JToken _value;
    public string Key { get; set; }

    private bool OverwriteType { get; set; }

    #region ctors

    public PropEntry(string k, string v)
    {
        Key = k;
        // This runs the setter before _originalType is assigned, so the first value goes through
        // the type-guessing path rather than the type lock.
        Value = new JValue(v);
        _originalType = DetermineJsonType(v);
        OverwriteType = false;
    }

    #endregion

    // messy
    public JToken Value
    {
        get { return _value; }
        set
        {
            if (!OverwriteType && _originalType != null)
            {
                // With original type JsonInt, assigning "abc" fails Int32.TryParse, so ParseTo
                // returns null and this throws. An entry typed JsonGarbage throws
                // ArgumentOutOfRangeException here, because ParseTo has no case for it.
                var r = ParseTo(value, (JsonType)_originalType);
                if (r == null)
                    throw new FormatException();
                _value = r;
                return;
            }

            // Each successful parse replaces the previous one, so the last match wins: bool over
            // int over float over plain text over JSON. For "42", the JSON, text, float and int
            // parses all succeed, and the int 42 is kept.
            var obj = ParseTo(value, JsonType.JsonJson);
            if (obj != null)
                _value = obj;
            var s = ParseTo(value, JsonType.JsonString);
            if (s != null)
                _value = s;
            var f = ParseTo(value, JsonType.JsonFloat);
            if (f != null)
                _value = f;
            var i = ParseTo(value, JsonType.JsonInt);
            if (i != null)
                _value = i;
            var b = ParseTo(value, JsonType.JsonBool);
            if (b != null)
                _value = b;
            // Reached with nothing matched for input such as multi-line text that is not JSON. The
            // raw token is kept only if no earlier value exists.
            if (_value == null)
                _value = value;
        }
    }

    public void Overwrite(bool setting)
    {
        OverwriteType = setting;
    }

    public bool IsTrue()
    {
        // Compares the text form case-insensitively, so both a boolean JValue (printed "True") and
        // the string "TRUE" count.
        return Value.ToString().ToLower() == "true";
    }

    #region PublicCompat

    /// <summary>
    /// Returns a token of the requested type, or null when the text does not fit it.
    /// </summary>
    private static JToken ParseTo(JToken token, JsonType type)
    {
        JToken retVal = null;
        switch (type)
        {
            case JsonType.JsonJson:
                try
                {
                    JToken.Parse(token.ToString());
                }
                catch (Exception)
                {
                    break;
                }
                retVal = token;
                break;
            case JsonType.JsonString:
                // Text containing a line break is not accepted as a plain string.
                if (token.ToString().Contains("\n"))
                    break;
                retVal = token;
                break;
            case JsonType.JsonInt:
                int ival;
                if (Int32.TryParse(token.ToString(), out ival))
                    retVal = new JValue(ival);
                break;
            case JsonType.JsonFloat:
                float fval;
                if (Single.TryParse(token.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out fval))
                    retVal = new JValue(fval);
                break;
            case JsonType.JsonBool:
                if (token.ToString().ToLower() == "true")
                    retVal = new JValue(true);
                if (token.ToString().ToLower() == "false")
                    retVal = new JValue(false);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return retVal;
    }

    public JsonType DetermineJsonType(string v)
    {
        // Checks run in the order bool, int, float, so "1.5" fails int and becomes JsonFloat. Only
        // multi-line text is tried as JSON, so a single-line "{}" is classed as a string.
        if (v.ToLower() == "true" || v.ToLower() == "false")
            return JsonType.JsonBool;

        int ival;
        if (Int32.TryParse(v, out ival))
            return JsonType.JsonInt;

        float fval;
        if (Single.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out fval))
            return JsonType.JsonFloat;

        if (v.Contains("\n"))
        {
            try
            {
                JToken.Parse(v);
                return JsonType.JsonJson;
            }

            catch (Exception)
            {
                return JsonType.JsonGarbage;
            }
        }

        return JsonType.JsonString;
    }

    public JsonType? MyOriginalType()
    {
        return _originalType;
    }

    public string DescribeJsonType(JsonType? jt)
    {
        if (jt != null)
        {
            switch (jt)
            {
                case JsonType.JsonString:
                    return "text";
                case JsonType.JsonInt:
                    return "integer";
                case JsonType.JsonFloat:
                    return "decimal value";
                case JsonType.JsonBool:
                    return "boolean (true or false)";
                case JsonType.JsonJson:
                    return "raw json";
                case JsonType.JsonGarbage:
                    return "invalid json syntax (unsupported string)";
            }
        }
        // A null type falls through to "unknown".
        return "unknown";
    }

    #endregion
}
}
