using System;
using System.Collections;
using System.IO;

namespace VirtualPhotoOrganizer.Util {
    /// <summary>
    /// Loads the whole file at construction and answers queries from that text; it throws
    /// FileNotFoundException if the file is missing.
    /// </summary>
    internal class TXmlReader : TXmlNodeHandler {
        private string Path;
        private string XmlText;
        /// <summary>
        /// Small class for reading xml.
        /// </summary>
        /// <param name="path">Filepath of xml file.</param>
        public TXmlReader(string path) {
            Path = path;
            Open();
        }
        /// <summary>
        /// Finds all nodes that are main-levels. (nodes with base node set to nothing)
        /// </summary>
        /// <returns>Array of main-nodes.</returns>
        public string[] GetNodes() {
            ArrayList list = new ArrayList();
            for (int i = 0; i < XmlText.Length; i++) {
                // Skips closing tags and declarations starting with "<?", so each opening tag name
                // is listed in document order, duplicates included.
                if ((XmlText[i] == '<') && (i != XmlText.Length - 1) && (XmlText[i + 1] != '/') && (XmlText[i + 1] != '?')) {      // if '<';   '<'!=last elem; [i+1]!='/'; not root-node.
                    int j = 0;
                    // Reads up to the next '>', so attributes become part of the listed name.
                    while ((i + j) + 1 < XmlText.Length && XmlText[(i + j) + 1] != '>') {         // jump forward until reaching '>' or the end
                        if (i + j == XmlText.Length)                // exit if end of file is reached.
                            break;
                        j++;
                    }

                    list.Add(XmlText.Substring(i + 1, j));          // Add Element `n to list where n is the name of the element.
                    // Moves i to the '>' so the loop resumes after the tag.
                    i += j + 1;
                }
            }
            return ((string[])list.ToArray(typeof(string)));
        }
        /// <summary>
        /// Retrieve a value from Xml.
        /// </summary>
        /// <param name="masterNode">Element belonging to base node.. This refers to the index of the subNode</param>
        /// <param name="masterNodeIndex">Index of masterNode..</param>
        /// <param name="subNode">Get this subnode if found.</param>
        /// <param name="subNodeIndex">Index of subNode if more than 1 was found</param>
        /// <param name="defaultValue">Will be returned if no value was found.</param>
        /// <returns>Text of subNode[subNodeIndex] if found in masterNode[masterNodeIndex]</returns>
        public string GetString(string masterNode, int masterNodeIndex, string subNode, int subNodeIndex, string defaultValue) {
            // Get the value of Node. If it does exist then the return value is what the assignment anticipated.
            TXmlReader.ReaderReturnValue returnValue = GetNodeContent(XmlText, masterNode, masterNodeIndex, subNode, subNodeIndex);
            if (returnValue.foundNode) {
                return returnValue.text;
            } else {
                return defaultValue;
            }
        }
        /// <summary>
        /// Get textual content of the file.
        /// </summary>
        /// <returns>Text of the file.</returns>
        public string GetXmlText() {
            // Reads from disk only before the text has been loaded; afterwards the cached text is
            // returned.
            if (XmlText == null) {
                StreamReader r = new StreamReader(Path);
                string str = r.ReadToEnd();
                r.Close();
                return str;
            } else {
                return XmlText;
            }
        }
        /// <summary>
        /// Get xml-text from another source.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <returns></returns>
        internal string GetXmlText(string path) {
            StreamReader r = new StreamReader(path);
            string str = r.ReadToEnd();
            r.Close();
            return str;
        }
        /// <summary>
        /// Open the file and import the text.
        /// </summary>
        private void Open() {
            if (File.Exists(Path)) {
                XmlText = GetXmlText();
            } else {
                throw new FileNotFoundException("File could not be found", Path);
            }
        }
        internal class ReaderReturnValue {
            public bool foundNode;
            public string text;
            public ReaderReturnValue() {
            }
        }
    }
}
