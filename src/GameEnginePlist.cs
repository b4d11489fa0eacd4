/*
 * Holds settings and saved values as a JSON object tree that is read and written by
 * slash-separated paths. Getters walk the path with Find and answer their default when a step is
 * not an object, the key is missing, or the leaf is null or not a plain value. Setters build any
 * missing objects along the path with Set and raise the changed flag. Dates are stored as
 * round-trip ISO 8601 strings, so getDate parses exactly what setDate wrote.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A tree of values addressed by '/'-separated paths ("Global/LatestVersion_Android"). Every get
/// answers its default when the path is missing. Shared by GameEngineStorage and GameEnginePatch.
/// </summary>
public class GameEnginePlist
{
    private JObject root;

    // Set by every change; GameEngineStorage writes the plist when it is set.
    public bool changed;

    public GameEnginePlist()
    {
        root = new JObject();
    }

    public static GameEnginePlist FromJson(string json)
    {
        GameEnginePlist plist = new GameEnginePlist();
        // DateParseHandling.None keeps date-like strings as strings, so getDate's round-trip parse
        // sees the exact text that setDate stored.
        JsonReader reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None };
        plist.root = JObject.Load(reader);
        return plist;
    }

    public string ToJson()
    {
        return root.ToString(Formatting.Indented);
    }

    // --------------------------------------------------
    public object GetValueForPath(string path)
    {
        JToken token = Find(path);
        JValue value = token as JValue;
        // A leaf gives its raw value, an object or array gives the token itself, and a missing
        // path gives null.
        return value != null ? value.Value : token;
    }

    public int getInt(string path, int defaultValue = 0)
    {
        JValue value = Find(path) as JValue;
        // Conversion uses the invariant culture, so a stored "12" or 12 both read as 12. A path
        // that ends on an object returns the default.
        return value != null && value.Value != null ? Convert.ToInt32(value.Value, CultureInfo.InvariantCulture) : defaultValue;
    }

    public string getString(string path, string defaultValue = null)
    {
        JValue value = Find(path) as JValue;
        return value != null && value.Value != null ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : defaultValue;
    }

    public bool getBool(string path, bool defaultValue = false)
    {
        JValue value = Find(path) as JValue;
        return value != null && value.Value != null ? Convert.ToBoolean(value.Value, CultureInfo.InvariantCulture) : defaultValue;
    }

    public DateTime getDate(string path, DateTime defaultValue)
    {
        string text = getString(path);
        // Only a missing or null value falls back to the default.
        return text != null ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : defaultValue;
    }

    // --------------------------------------------------
    public void setInt(string path, int value)
    {
        Set(path, new JValue(value));
    }

    public void setString(string path, string value)
    {
        Set(path, new JValue(value));
    }

    public void setBool(string path, bool value)
    {
        Set(path, new JValue(value));
    }

    public void setDate(string path, DateTime value)
    {
        Set(path, new JValue(value.ToString("o", CultureInfo.InvariantCulture)));
    }

    public void addInt(string path, int value)
    {
        // A missing value starts from 0: addInt("a/b", 3) on an empty plist stores 3, and a second
        // call stores 6.
        setInt(path, getInt(path) + value);
    }

    // --------------------------------------------------
    private JToken Find(string path)
    {
        JToken token = root;
        foreach (string key in path.Split('/'))
        {
            // Walking into a value that is not an object, such as "a/b" when "a" holds a number,
            // ends the search with null.
            JObject node = token as JObject;
            if (node == null)
                return null;
            token = node[key];
        }
        return token;
    }

    private void Set(string path, JToken value)
    {
        string[] keys = path.Split('/');
        JObject node = root;
        for (int i = 0; i < keys.Length - 1; i++)
        {
            // A missing key, or one holding a plain value, is replaced by a new object, so setting
            // "a/b" when "a" is 5 discards that 5.
            JObject child = node[keys[i]] as JObject;
            if (child == null)
            {
                child = new JObject();
                node[keys[i]] = child;
            }
            node = child;
        }
        node[keys[keys.Length - 1]] = value;
        // changed is set even when the new value equals the old one.
        changed = true;
    }
}
