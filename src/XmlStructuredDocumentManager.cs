using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Lornevia.CommonAndInterfaces.Utility
{
   /// <summary>
   /// Owns the one XmlDocument that all XmlStructuredStorage nodes of a storage tree share, the file it was
   /// loaded from and the merge rules in force.
   /// </summary>
   public class XmlStructuredDocumentManager
   {
      private XmlDocument document = new XmlDocument();
      private string fileName;
      private List<MergeRule> mergeRules;

      /// <summary>The document element, or null when nothing is loaded.</summary>
      public XmlNode RootNode
      {
         get { return document.DocumentElement; }
      }

      /// <summary>Loads a file and remembers it for SaveFile(); false when it cannot be loaded.</summary>
      public bool LoadFile(string file)
      {
         try
         {
            document = new XmlDocument();
            document.Load(file);
            fileName = file;
            return true;
         }
         catch (System.Exception)
         {
            return false;
         }
      }

      /// <summary>Replaces the content with the xml given; false when it cannot be parsed.</summary>
      public bool LoadString(string xml)
      {
         try
         {
            document.LoadXml(xml);
            return true;
         }
         catch (XmlException)
         {
            return false;
         }
      }

      /// <summary>Starts an empty document with a Root element.</summary>
      public void InitializeEmpty()
      {
         LoadString("<?xml version=\"1.0\"?><Root/>");
      }

      /// <summary>Writes the document back to the file it was loaded from or last saved to.</summary>
      public void SaveFile()
      {
         if (fileName == null)
            throw new System.InvalidOperationException("No file to save to");
         document.Save(fileName);
      }

      /// <summary>Writes the document to a file.</summary>
      public bool SaveFile(string file)
      {
         document.Save(file);
         fileName = file;
         return true;
      }

      /// <summary>The whole document as a string.</summary>
      public string SaveString()
      {
         return document.OuterXml;
      }

      /// <summary>Clears the content.</summary>
      public void RemoveAll()
      {
         document.RemoveAll();
      }

      public XmlElement CreateElement(string name)
      {
         return document.CreateElement(name);
      }

      public XmlAttribute CreateAttribute(string name)
      {
         return document.CreateAttribute(name);
      }

      public XmlCDataSection CreateCDataSection(string data)
      {
         return document.CreateCDataSection(data);
      }

      /// <summary>Replaces the merge rules; null means none.</summary>
      public void SetMergeRules(List<MergeRule> rules)
      {
         mergeRules = rules;
      }

      /// <summary>The rules for the node with the given storage path (e.g. Root\A\B), or null.</summary>
      public List<MergeRule> GetMergeRulesByNode(string nodePath)
      {
         if (mergeRules == null)
            return null;
         return mergeRules.Where(rule => rule.NodePath == nodePath).ToList();
      }
   }

   /// <summary>How a merged child node meets the target's children.</summary>
   public enum MergeMode
   {
      /// <summary>Merge into the matching child, creating it when missing.</summary>
      Merge,
      /// <summary>Append a new child when none matches.</summary>
      Append,
      /// <summary>Truncate and merge.</summary>
      Substitute,
   }

   /// <summary>A merge rule for the children named ChildNodeName of the node at NodePath.</summary>
   public class MergeRule
   {
      public MergeRule(string nodePath, string childNodeName, string identitiyField = "Name", MergeMode mergeMode = MergeMode.Merge)
      {
         NodePath = nodePath;
         ChildNodeName = childNodeName;
         IdentitiyField = identitiyField;
         MergeMode = mergeMode;
      }

      /// <summary>Storage path of the node whose children the rule is for.</summary>
      public string NodePath { get; private set; }

      public string ChildNodeName { get; private set; }

      /// <summary>The attribute that identifies a child.</summary>
      public string IdentitiyField { get; private set; }

      public MergeMode MergeMode { get; private set; }
   }
}
