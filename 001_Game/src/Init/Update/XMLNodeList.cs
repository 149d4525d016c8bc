/*
 * The elements of one tag under an XMLNode, in document order.
 */
using System.Collections.Generic;

namespace Init.Update
{
    class XMLNodeList : List<XMLNode>
    {
        public void Push(XMLNode node)
        {
            Add(node);
        }
    }
}
