using System.Xml;
using Newtonsoft.Json;

namespace Wordpress.Helpers;

/// <summary>
/// XML to JSON through Newtonsoft.Json: elements become properties under their qualified names,
/// attributes "@name", repeated elements arrays, and the declaration "?xml".
/// </summary>
public static class JSon
{
    public static string XmlToJSON(XmlDocument doc) => JsonConvert.SerializeXmlNode(doc);
}
