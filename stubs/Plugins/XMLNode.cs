// Replacement for the lightweight XML parser plug-in (XMLNode): an element as "@attribute" strings, "_text" and child lists by element name.
using System.Collections.Generic;

public class XMLNode : Dictionary<string, object>
{
}
