/*
 * Static helpers over the System.Xml DOM for deleting nodes by XPath, checking a document against
 * a template's element paths and attributes, escaping text, building ComboBox markup, copying
 * nodes and attributes, and reading or writing inner text and attribute values. Most readers
 * swallow exceptions and return "" or a caller-supplied default. The setters do nothing when the
 * node or attribute is missing. The typed attribute getters build on GetAttributeValue, and
 * CopyNode builds on CreateChildNode and CopyAttributes. ValidateXml hands off to SimpleValidate
 * and shows a message box when validation fails.
 */
using System;
using System.Security;
using System.Xml;

using System.Windows.Forms;

namespace _Common.Survey.Helpers
{
	/// <summary>
	/// Summary description for XmlHelper.
	/// </summary>
	internal class XmlHelper
	{
		#region Constructors
		internal XmlHelper()
		{
		}
		#endregion
		#region Static Functions
		/*****************************************************/

		#region Node Functions
		internal static int DeleteNodes(XmlDocument xmldoc, string xpath)
		{
			// A null xmldoc throws below and is caught; the null parentNode passed on then fails
			// inside the other overload's try, which returns 0.
			XmlNode parentNode = null;
			try {
				//build a root node for our xpath expression
				parentNode = xmldoc.DocumentElement;
                if (parentNode == null) {
                    return 0;
                }
			}
			catch {
				//no root node - no need to delete
			}
			return XmlHelper.DeleteNodes(parentNode, xpath);
		}
		internal static int DeleteNodes(XmlNode parentNode, string xpath)
		{
			int delete_count = 0;
			try {
				
				// The query is rerun after every removal, because each pass removes only the first
				// match. For example, xpath "Item" with three matching children returns 3.
				while (true) {
					XmlNode foundNode = parentNode.SelectSingleNode(xpath);
					if (foundNode == null) {
						break;
					}
					foundNode.ParentNode.RemoveChild(foundNode);
					delete_count++;
				}

			}
			catch {
				//no problem - record not deleted			
			}
			return delete_count;
		}
		internal static bool ValidateDocument(XmlDocument xmldoc, string xml)
		{
			if (xmldoc == null) {
				return false;
			}
            XmlDocument test_doc = new XmlDocument();
            // With no resolver, loading the template fetches no external DTDs or entities.
            test_doc.XmlResolver = null;
            try {
                test_doc.LoadXml(xml);
            }
            catch (Exception e) {
                throw new Exception("Invalid Template Xml: " + e.Message);
            }

			// A null xmldoc returns false before the template is parsed, while a template that
			// fails to parse is rethrown with an "Invalid Template Xml" prefix.
			return XmlHelper.ValidateDocument_ProcessNode(xmldoc, "", test_doc.DocumentElement);
		}

        /// <summary>
        /// Walks the template's elements, building absolute paths from element names. For the
        /// template &lt;A x="1"&gt;&lt;B/&gt;&lt;/A&gt;, it requires that "/A" exists with an
        /// attribute x and that "/A/B" exists. Only the first node matching each path is checked,
        /// and only whether attributes are present, not their values. Text and other non-element
        /// children are ignored.
        /// </summary>
        private static bool ValidateDocument_ProcessNode(XmlDocument xmldoc, string test_xpath, XmlNode test_node)
		{
			test_xpath += "/" + test_node.Name;
			XmlNode node = xmldoc.SelectSingleNode(test_xpath);
			if (node == null) {
				return false;
			}
			//Make sure we have all the attributed we need
			foreach (XmlAttribute test_attr in test_node.Attributes) {
				XmlAttribute attr = node.Attributes[test_attr.Name];
				if (attr == null) {
					return false;
				}
			}
			//process all children
			foreach (XmlNode childnode in test_node.ChildNodes) {
				if (childnode.NodeType == XmlNodeType.Element) {
                    bool b = XmlHelper.ValidateDocument_ProcessNode(xmldoc, test_xpath, childnode);
					if (b == false) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Assigning InnerText and then reading InnerXml returns the text with markup characters
		/// escaped, so "a &amp; b" becomes "a &amp;amp; b".
		/// </summary>
		internal static string CleanXml(string xml)
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml("<Root></Root>");
			XmlNode root = xmldoc.SelectSingleNode("//Root");
			root.InnerText = xml;
			return root.InnerXml;
		}
		#region Specific Copy Functions
		/// <summary>
		/// Nothing here is caught, so parentNode needs a "selected" attribute, and every child
		/// needs a nodeName element and an attrName attribute. Values are escaped with
		/// SecurityElement.Escape, giving for example &lt;ComboBox selected="1"&gt;&lt;Item
		/// displaytext="Red" value="1"/&gt;&lt;/ComboBox&gt;.
		/// </summary>
		internal static string GetComboBoxXml(XmlNode parentNode, string attrName, string nodeName)
		{
			string xml = "";
			xml = "<ComboBox selected=\"" + SecurityElement.Escape(parentNode.Attributes["selected"].Value) + "\">";
			foreach (XmlNode node in parentNode) {
				xml = xml + "<Item displaytext=\"";
				xml += SecurityElement.Escape(node[nodeName].InnerText) + "\" value=\"";
				xml += SecurityElement.Escape(node.Attributes[attrName].InnerText) + "\"/>";
			}
			xml = xml + "</ComboBox>";
			return xml;
		}
		#endregion
		#region Copy Functions
		/// <summary>
		/// Appending through the attribute collection replaces an existing attribute of the same
		/// name. Any failure is rethrown as a generic "Unable to append attribute" exception.
		/// </summary>
		internal static XmlAttribute AppendAttribute(XmlNode node, string attribute_name, string attribute_value)
		{
			try {
				XmlAttribute attr = node.OwnerDocument.CreateAttribute(attribute_name);
				if (attr != null) {
					attr.Value = attribute_value;
					attr = node.Attributes.Append(attr);
					return attr;
				}
			}
			catch {
				throw new Exception("Unable to append attribute");
			}
			return null;
		}

		internal static XmlNode CopyNode(XmlNode sourceNode, XmlNode destinationNode)
		{
			return XmlHelper.CopyNode(sourceNode, destinationNode, true);
		}
		/// <summary>
		/// Creates a new element with the source's LocalName as the last child of destinationNode,
		/// then copies InnerXml and, optionally, the attributes. Exceptions are swallowed: the
		/// result is null if creation failed, or a partly filled node if a later step failed.
		/// </summary>
		internal static XmlNode CopyNode(XmlNode sourceNode, XmlNode destinationNode, bool copyAttributes)
		{
			XmlNode newNode = null;
			try {
				if (sourceNode == null) {
					return null;
				}
				if (destinationNode == null) {
					return null;
				}
				string nodeName = sourceNode.LocalName;
				newNode = XmlHelper.CreateChildNode(destinationNode, nodeName);
				if (newNode == null) {
					return null;
				}
				newNode.InnerXml = sourceNode.InnerXml;
                if (copyAttributes)
                {
                    XmlHelper.CopyAttributes(sourceNode, newNode);
                }
			}
			catch {
			}
			return newNode;
		}
		internal static void CopyAttributes(XmlNode sourceNode, XmlNode destinationNode)
		{
			if (sourceNode == null || sourceNode.Attributes == null || sourceNode.Attributes.Count <= 0) {
				return;
			}
			if (destinationNode == null) {
				return;
			}
			// Each attribute has its own try block, so one failure does not stop the rest.
			foreach (XmlAttribute attr in sourceNode.Attributes) {
				try {
					XmlHelper.AppendAttribute(destinationNode, attr.LocalName, attr.Value);
				}
				catch {
				}
			}
			// A second pass assigns each value again to the attribute found by local name on the
			// destination.
			foreach (XmlAttribute attr in sourceNode.Attributes) {
				try {
					destinationNode.Attributes[attr.LocalName].Value = attr.Value;
				}
				catch {
				}
			}
		}

		/// <summary>
		/// Note the argument order: destination first, then source, which is the reverse of
		/// CopyNode. Reassigning InnerXml reparses everything, so the destination's old child nodes
		/// are replaced by new objects.
		/// </summary>
		internal static void CopyChildNodes(XmlNode destinationNode, XmlNode sourceNode)
		{
			string existing_xml = destinationNode.InnerXml;
			string source_xml = sourceNode.InnerXml;
			existing_xml += source_xml;
			destinationNode.InnerXml = existing_xml;
		}

		internal static XmlNode CreateChildNode(XmlNode parentNode, string childNodeName)
		{
			return XmlHelper.CreateChildNode(parentNode, childNodeName, true);
		}
        internal static XmlNode CreateChildNode(XmlDocument xmldoc, string childNodeName)
		{
			return XmlHelper.CreateChildNode(xmldoc, childNodeName, true);
		}
        /// <summary>
        /// Returns null when the document has no root element.
        /// </summary>
        internal static XmlNode CreateChildNode(XmlDocument xmldoc, string childNodeName, bool append)
        {
            XmlNode parentNode = xmldoc.DocumentElement;
            if (parentNode == null) {
                return null;
            }
            return XmlHelper.CreateChildNode(parentNode, childNodeName, append);
        }
        /// <summary>
        /// When append is true the new element becomes the last child; when false it becomes the
        /// first.
        /// </summary>
        internal static XmlNode CreateChildNode(XmlNode parentNode, string childNodeName, bool append)
		{
			try {
				XmlNode node = parentNode.OwnerDocument.CreateElement(childNodeName);
				if (append) {
					return parentNode.AppendChild(node);
				}
				return parentNode.PrependChild(node);
			}
			catch (Exception e) {
				throw e;
			}
		}
		#endregion
		#region InnerText
		/// <summary>
		/// Returns "" both when the node is missing and on any exception, such as a bad XPath, so
		/// callers cannot tell this from empty text.
		/// </summary>
		internal static string GetInnerText(XmlDocument xmldoc, string xpath)
		{
			string val = "";
			try {
				XmlNode node = null;
                node = xmldoc.SelectSingleNode(xpath);
				if (node == null) {
					return "";
				}
				val = node.InnerText;
			}
			catch {
			}
			return val;
		}
		internal static string GetInnerText(XmlNode parentNode, string xpath)
		{
			string val = "";
			try {
				XmlNode node = parentNode.SelectSingleNode(xpath);
				if (node == null) {
					return "";
				}
				val = node.InnerText;
			}
			catch {
			}
			return val;
		}
        /// <summary>
        /// Does nothing when no node matches. Setting InnerText replaces all of the node's children
        /// with one text node.
        /// </summary>
        internal static void SetInnerText(XmlDocument xmldoc, string xpath, string text)
		{
			try {
				XmlNode node = null;
                node = xmldoc.SelectSingleNode(xpath);
				if (node == null) {
					return;
				}
				node.InnerText = text;
			}
			catch {
			}
		}
		internal static void SetInnerText(XmlNode parentNode, string xpath, string text)
		{
			try {
				XmlNode node = parentNode.SelectSingleNode(xpath);
				if (node == null) {
					return;
				}
				node.InnerText = text;
			}
			catch {
			}
		}
		#endregion
		#region Attribute Functions
		/// <summary>
		/// Returns default_value when the attribute is missing (lookup gives "") or the text does
		/// not parse. For example, "3.5" gives 3.5, and "" gives default_value.
		/// </summary>
		internal static double GetAttributeDoubleValue(XmlNode parentNode, string xpath, string attribute_name, double default_value)
		{
			double attr = default_value;
			try {
				string val = XmlHelper.GetAttributeValue(parentNode, xpath, attribute_name);
				attr = Double.Parse(val);
			}
			catch {
			}
			return attr;
		}
		/// <summary>
		/// Reads the attribute from parentNode itself, through the "." XPath of the two-argument
		/// GetAttributeValue.
		/// </summary>
		internal static int GetAttributeIntValue(XmlNode parentNode, string attribute_name, int default_value)
		{
			int attr = default_value;
			try {
				string val = XmlHelper.GetAttributeValue(parentNode, attribute_name);
				attr = Int32.Parse(val);
			}
			catch {
			}
			return attr;
		}
		internal static bool GetAttributeBoolValue(XmlNode parentNode, string attribute_name, bool default_value)
		{
			bool attr = default_value;
			try {
				string val = XmlHelper.GetAttributeValue(parentNode, attribute_name);
				// Boolean.Parse accepts only "true" or "false" in any case; values such as "1" or
				// "yes" throw and fall back to default_value.
				attr = Boolean.Parse(val);
			}
			catch {
			}
			return attr;
		}
		internal static string GetAttributeValue(XmlNode parentNode, string attribute_name)
		{
			return XmlHelper.GetAttributeValue(parentNode, ".", attribute_name);
		}
        internal static string GetAttributeValue(XmlDocument xmldoc, string xpath, string attribute_name)
        {
            string val = "";
            try {
                XmlNode node = null;
                node = xmldoc.SelectSingleNode(xpath);
                if (node == null) {
                    return "";
                }
                XmlAttribute attr = null;
                attr = node.Attributes[attribute_name];
                if (attr == null) {
                    return "";
                }
                val = attr.Value;
            }
            catch {
            }
            return val;
        }
		internal static string GetAttributeValue(XmlNode parentNode, string xpath, string attribute_name)
		{
			string val = "";
			try {
				XmlNode node = null;
                node = parentNode.SelectSingleNode(xpath);
				if (node == null) {
					return "";
				}
				XmlAttribute attr = null;
				attr = node.Attributes[attribute_name];
				if (attr == null) {
					return "";
				}
				val = attr.Value;
			}
			catch {
			}
			return val;
		}

		internal static void SetAttributeValue(XmlNode parentNode, string attribute_name, string attribute_value)
		{
			XmlHelper.SetAttributeValue(parentNode, ".", attribute_name, attribute_value);
		}
        /// <summary>
        /// Only updates an attribute that already exists and never creates one; use AppendAttribute
        /// to add a new attribute.
        /// </summary>
        internal static void SetAttributeValue(XmlDocument xmldoc, string xpath, string attribute_name, string attribute_value)
        {
            try {
                XmlNode node = null;
                node = xmldoc.SelectSingleNode(xpath);
                if (node == null) {
                    return;
                }
                XmlAttribute attr = null;
                attr = node.Attributes[attribute_name];
                if (attr == null) {
                    return;
                }
                attr.Value = attribute_value;
            }
            catch {
            }
        }
		internal static void SetAttributeValue(XmlNode parentNode, string xpath, string attribute_name, string attribute_value)
		{
			try {
				XmlNode node = null;
                node = parentNode.SelectSingleNode(xpath);
				if (node == null) {
					return;
				}
				XmlAttribute attr = null;
				attr = node.Attributes[attribute_name];
				if (attr == null) {
					return;
				}
				attr.Value = attribute_value;
			}
			catch {
			}
		}
		#endregion
		#region Validate Funcitons
		internal static bool ValidateXml(string xmlPath, string xsdPath)
		{
			string err;
			return XmlHelper.ValidateXml(xmlPath, xsdPath, out err);
		}
		/// <summary>
		/// Blocks on a message box when validation fails. On success err_results is "", because
		/// SimpleValidate clears its errors before reading the document.
		/// </summary>
		internal static bool ValidateXml(string xmlPath, string xsdPath, out string err_results)
		{
			bool result = false;
			SimpleValidate valid = new SimpleValidate();
			if (valid.ValidateXML(xmlPath, xsdPath) == false) {
				err_results = valid.ErrorMsg;
				MessageBox.Show(valid.ErrorMsg, "Validate XML", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
			}
			else {
				err_results = valid.ErrorMsg;
				result = true;
			}
			return result;
		}
		#endregion


		#endregion
		#endregion
	}
}
