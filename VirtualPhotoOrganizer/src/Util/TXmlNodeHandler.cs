using System;

namespace VirtualPhotoOrganizer.Util {
    /// <summary>
    /// Base for a minimal text-scanning XML reader; nodes are matched by name text, not parsed, so
    /// attributes and nesting of same-named nodes are not handled.
    /// </summary>
    internal abstract class TXmlNodeHandler {
        protected TXmlNodeHandler() {
        }
        /// <summary>
        /// Find the end of the root node.
        /// </summary>
        /// <param name="xmlText">String of xml.</param>
        /// <returns>Position before the last closing tag, or 0 if none was found.</returns>
        protected int FindEndOfRootNode(string xmlText) {
            int pos = xmlText.Length - 1;
            while (pos >= 0) {
                // The test at pos - 1 runs even when pos is 0, where it indexes outside the string
                // if the first character is '/'.
                if ((xmlText[pos] == '/') && (xmlText[pos - 1] == '<'))
                    return pos - 1;
                pos--;
            }
            return 0;
        }
        /// <summary>
        /// Find position in string of xml[first char|last char]
        /// </summary>
        /// <param name="nBegin">Begin of node (include "<")</param>
        /// <param name="nEnd">End of Node (include ">")</param>
        /// <param name="xmlText">String of xml.</param>
        /// <param name="node">Node.</param>
        /// <param name="index">Index of node.</param>
        /// <param name="startPos">Position in the xml string to start searching from.</param>
        /// <param name="includeNodes">Include positions in xmltext of <,>,/ while judging nEnd?</param>
        // <node>
        //  ^    ^
        private void FindNode(out int nBegin, out int nEnd, string xmlText, string node, int index, int startPos, int endPos, bool includeNodes) {
            // Matches "<node>" exactly, so a tag written with attributes or spaces is not found.
            string begin = node + '>';                        // node> (without <)
            int found = 0;
            nBegin = startPos;
            nEnd = 0;
            // index is counted from 1; with index 0 the loop does not run and the search for the
            // closing tag starts at startPos.
            while (found < index) {                             // don't stop until index is reached
                nBegin = GetNextPos(xmlText, begin, nBegin, endPos);  // Get next position of node definition
                if (nBegin != -1) {                               // if not out of range -> line loop;
                    found++;
                    // Moves nBegin past "node>" so it points at the first content character.
                    nBegin += begin.Length;
                } else {                                        // if out of range set nEnd to endPos and exit method
                    // When not found, nBegin stays -1, which is how callers detect a missing node.
                    nEnd = endPos;
                    return;
                }
            }
            string end = '/' + begin;                         // /node> (without <)
            nEnd = GetNextPos(xmlText, end, nBegin, endPos);    // Get next position of end-node definition
            if (nEnd == -1)                                     // if out of range set nEnd to endPos and exit method
                nEnd = endPos;
            else {                                            // if not out of range EXIT METHOD WITH nEnd
                // GetNextPos returns the position after '<', so stepping back one lands on the '<'
                // of the closing tag, giving an exclusive end for Substring.
                nEnd--;
                if (includeNodes) {                             // if nodes should be included
                    nBegin -= begin.Length + 1;
                    nEnd += end.Length + 1;
                }
            }
        }
        /// <summary>
        /// Gets next position of a specific string.
        /// </summary>
        /// <param name="xmlText">String of Xml that needs to be searched.</param>
        /// <param name="searchStr">String to search for.</param>
        /// <param name="startPos">Position where to start.</param>
        /// <returns>Position of next string or -1 if not found.</returns>
        private int GetNextPos(string xmlText, string searchStr, int startPos, int endPos) {
            // Limits i so a match cannot run past endPos; e.g. endPos 20 and a 6-char search gives
            // a last start of 14.
            int lastStart = endPos - searchStr.Length + 1;
            for (int i = startPos; i < lastStart; i++) {
                int j = 0;
                if (xmlText[i] == '<')
                {
                    // first char is '<'..
                    i++;
                    while (xmlText[i + j] == searchStr[j++]) {
                        if (j == searchStr.Length)  // entire string together -> return position
                            return i;
                    }
                    // Skips over the characters already compared before the loop's own increment.
                    i += j - 1;
                }
            }
            return -1;
        }
        /// <summary>
        /// Get content of a node.
        /// </summary>
        /// <param name="xmlText">String of xml.</param>
        /// <param name="masterNode">An element or "" if none.</param>
        /// <param name="mnIndex">Index of a master node.</param>
        /// <param name="subNode">Specify a child.</param>
        /// <param name="snIndex">Index of subnode.</param>
        /// <returns>Multi-structure with Content and true if node exists. -- text == "" -> Node exists without content.</returns>
        protected TXmlReader.ReaderReturnValue GetNodeContent(string xmlText, string masterNode, int mnIndex, string subNode, int snIndex) {
            int mnBegin, mnEnd;
            int snBegin, snEnd;

            TXmlReader.ReaderReturnValue returnValue = new TXmlReader.ReaderReturnValue();

            // An empty masterNode searches the whole text for subNode.
            if (masterNode.Length > 0)    // if no masterNode then start search of subNode at 0;
            {
                FindNode(out mnBegin, out mnEnd, xmlText, masterNode, mnIndex, 0, xmlText.Length - 1, false);  // Get position of masterNode,
                if (mnBegin == -1)             // Node not found
                {
                    returnValue.foundNode = false;
                    return returnValue;
                }
            } else {                          // if ("" is a masternode) start at 0
                mnBegin = 0;
                mnEnd = xmlText.Length - 1;
            }
            FindNode(out snBegin, out snEnd, xmlText, subNode, snIndex, mnBegin, mnEnd, false);           // Find Node in the Masternode Space
            if (snBegin == -1) {                    // Node not found
                returnValue.foundNode = false;
                return returnValue;
            }
            returnValue.foundNode = true;                           // Exit here with node found.
            // Content is the raw text between the tags, including any child markup.
            returnValue.text = xmlText.Substring(snBegin, snEnd - snBegin);
            return returnValue;
        }
    }
}
