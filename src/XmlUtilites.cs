using System.Xml;

namespace Lornevia.CommonAndInterfaces.Utility
{
   /// <summary>Small xml helpers.</summary>
   public static class XmlUtilites
   {
      /// <summary>The value of the attribute, or null when the node or the attribute is missing.</summary>
      public static string GetXmlAttribute(XmlNode node, string attributeName)
      {
         XmlNode attribute = node == null || node.Attributes == null ? null : node.Attributes.GetNamedItem(attributeName);
         return attribute == null ? null : attribute.Value;
      }
   }
}
