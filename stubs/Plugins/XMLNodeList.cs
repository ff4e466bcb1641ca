// Replacement for the lightweight XML parser plug-in (XMLNodeList): the elements of one name under a parent.
using System.Collections.Generic;

public class XMLNodeList : List<XMLNode>
{
}
