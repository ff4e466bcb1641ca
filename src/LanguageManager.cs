/*
 * Loads localized strings from ResX-style text assets under Resources and serves them by key. The
 * static constructor fills the English fallback table first, then loads the table for the device's
 * system language. GetValue checks the current table and then the fallback. Loading drops
 * everything up to the closing xsd:schema tag, wraps the rest in an XML declaration and an opening
 * root tag, and stores each data element's name attribute with the text of its first value child.
 * A language without an asset gets a copy of the fallback table.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LanguageManager
{
    private const string XmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<root>";
    const string ResourcePathFormat = "Localization/ImportedResX/{0}";
    private static readonly SystemLanguage DefaultLanguage = SystemLanguage.English;

    private static Dictionary<string, string> _defaultData = new Dictionary<string, string>();

    #region Static members

    /// <summary>
    /// Static field initializers, including _data declared further down, run before this body, so
    /// both tables exist here.
    /// </summary>
    static LanguageManager()
    {
        // The default table must be filled first, because LoadLanguage copies it whenever a
        // language's asset is missing.
        LoadLanguage(DefaultLanguage, _defaultData);
        ChangeLanguage(Application.systemLanguage);
    }

    public static string GetValue(string key)
    {
        string val;

        // When the key is in neither table, TryGetValue leaves val as null, so callers receive
        // null after the warning.
        if (!_data.TryGetValue(key, out val) && !_defaultData.TryGetValue(key, out val))
        {
            DebugUtility.LogWarning(string.Format("Missing data for {0}", key));
        }

        return val;
    }

    private static Dictionary<string, string> _data = new Dictionary<string, string>();

    public static void ChangeLanguage(SystemLanguage language)
    {
        LoadLanguage(language, _data);
    }

    private static void LoadLanguage(SystemLanguage language, Dictionary<string, string> data)
    {
        // Clearing first keeps keys from an earlier language out of the table, and it keeps Add
        // from throwing on keys loaded before.
        data.Clear();

        TextAsset tAsset = (TextAsset)Resources.Load(string.Format(ResourcePathFormat, language), typeof(TextAsset));

        if (tAsset == null)
        {
            foreach (var item in _defaultData)
            {
                data.Add(item.Key, item.Value);
            }

            return;
        }

        var header = "</xsd:schema>";
        string text = tAsset.text;

        int index = text.IndexOf(header);
        index += header.Length;

        string elementsChunk = text.Substring(index);

        // The asset's own closing root tag is still at the end of the chunk, so adding the
        // declaration and an opening root tag gives one complete root element.
        elementsChunk = XmlHeader + elementsChunk;

        ReadElements(elementsChunk, data);
    }

    private static void ReadElements(string xml, Dictionary<string, string> data)
    {
        XMLParser parser = new XMLParser();
        XMLNodeList nodeList = (XMLNodeList)parser.Parse(xml)["root"];

        foreach (XMLNode node in nodeList)
        {
            foreach (var pair in node)
            {
                if (pair.Key == "data")
                {
                    var xmlNodeList = (XMLNodeList)pair.Value;

                    foreach (XMLNode element in xmlNodeList)
                    {
                        // Only the first value child's text is used. The name attribute is the
                        // key, and Add throws if a name appears twice.
                        var list = (XMLNodeList)element["value"];
                        var valueNode = list[0];
                        string value = (string)valueNode["_text"];
                        data.Add((string)element["@name"], value);
                    }
                }
            }
        }
    }

    #endregion Static members
}
