/*
 * One program unit in the tree: its name, language, type, exported file names and protection flag.
 * It is written as a single self-closing element named after its type, and FromCodeHierarchy
 * rebuilds it from such an element.
 */
using System;
using System.Security;
using System.Xml;

namespace GenericUnits.CodeHierarchy
{
    public class AbstractedTreeLeaf : AbstractedTreeElement
    {
        public string Language { get; private set; }
        public string Type { get; private set; }
        public string XmlFilename { get; private set; }
        public string SclFilename { get; private set; }
        public string UserName { get; private set; }

        public bool IsSCL => !string.IsNullOrEmpty(SclFilename);

        public bool IsProtected { get; private set; }

        /// <summary>
        /// Name, language and type must be non-empty or construction throws; UserName is kept only
        /// when it differs from Name, so equal names are not written twice.
        /// </summary>
        public AbstractedTreeLeaf(string Name, string Language, string Type, bool KnowHowProtected = false, string XmlFilename = null, string SclFilename = null, string UserName = null) : base(Name)
        {
            if (string.IsNullOrEmpty(Language) || string.IsNullOrEmpty(Type))
            {
                throw new InvalidOperationException("Neither of the following parameters should be null or empty: name, langage, type");
            }
            this.Language = Language;
            this.Type = Type;
            this.XmlFilename = XmlFilename;
            this.SclFilename = SclFilename;
            IsProtected = KnowHowProtected;
            
            if(Name.Equals(UserName))
            {
                this.UserName = null;
            }
            else
            {
                this.UserName = UserName;
            }
        }

        /// <summary>
        /// Type "fb", name "Main", language "ST", file Main.xml and nothing else give &lt;FB
        /// name="Main" language="ST" exportstate="ok" file="Main.xml" protected="no" /&gt;; without
        /// an XML file exportstate is "error" and no file attribute is written.
        /// </summary>
        public override string ToCodeHierarchy()
        {
            return
            "<" + SecurityElement.Escape(Type.ToUpper()) +
            " name=\"" + SecurityElement.Escape(Name) +
            "\" language=\"" + SecurityElement.Escape(Language) +
            "\" exportstate=\"" + (string.IsNullOrEmpty(XmlFilename) ? "error" : "ok") +
            "\"" + (string.IsNullOrEmpty(XmlFilename) ? "" : " file=\"" + SecurityElement.Escape(XmlFilename) + "\"") +
            (IsSCL ? (" sclsource=\"" + SecurityElement.Escape(SclFilename) + "\"") : "") +
            " protected=\"" + (IsProtected ? "yes" : "no") + "\"" +
            (UserName == null ? " " : " username=\"" + SecurityElement.Escape(UserName) + "\" ") +
            "/>";
        }

        /// <summary>
        /// The element name becomes the type, so a type written uppercased comes back uppercased. A
        /// missing language is taken from the element name when that is TT or UDT; otherwise it
        /// stays empty and the constructor throws.
        /// </summary>
        public static AbstractedTreeLeaf FromCodeHierarchy(ref XmlReader XmlCode)
        {
            string language = XmlCode.GetAttribute("language");
            bool KnowHowProtected = XmlCode.GetAttribute("protected") != null && XmlCode.GetAttribute("protected").Equals("yes");

            if (string.IsNullOrEmpty(language))
            {
                string type = XmlCode.Name;

                if (type.Equals(UnitLanguage.TT.ToString()))
                {
                    language = UnitLanguage.TT.ToString();
                }
                else if (type.Equals(UnitLanguage.UDT.ToString()))
                {
                    language = UnitLanguage.UDT.ToString();
                }
            }
            
            return new AbstractedTreeLeaf(XmlCode.GetAttribute("name"), language, XmlCode.Name,KnowHowProtected, XmlCode.GetAttribute("file"), XmlCode.GetAttribute("sclsource"), XmlCode.GetAttribute("username"));
        }
    }
}
