/*
 * Folder node holding an ordered child list; it writes a Folder element with its children nested
 * and indented, and parses one back from a descriptor.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Xml;

namespace GenericUnits.CodeHierarchy
{
    public class AbstractedTreeTrunk : AbstractedTreeElement
    {
        public List<AbstractedTreeElement> Children { get; private set; }

        public AbstractedTreeTrunk(string Name) : base(Name)
        {
            Children = new List<AbstractedTreeElement>();
        }

        public AbstractedTreeTrunk CreateBranch(string Name)
        {
            AbstractedTreeTrunk newBranch = new AbstractedTreeTrunk(Name);
            AddChild(newBranch);
            return newBranch;
        }

        /// <summary>
        /// The parent is set before listing, so a child that already has a parent throws and is not
        /// added.
        /// </summary>
        public void AddChild(AbstractedTreeElement Child)
        {
            if (Child == null)
            {
                throw new InvalidOperationException("child paramenter cannot be null");
            }
            Child.Parent = this;
            Children.Add(Child);
        }

        protected string ChildrenCodeHieriarchy()
        {
            string result = "";
            foreach (AbstractedTreeElement Child in Children)
            {
                string current = Child.ToCodeHierarchy();
                if (Child is AbstractedTreeTrunk)
                {
                    // Line breaks inside a nested folder get an extra space, so each level of
                    // depth adds one leading space; leaves are single lines.
                    current = current.Replace("\r\n","\r\n ");
                }
                result += "\r\n "+current;
            }
            return result;
        }

        public override string ToCodeHierarchy()
        {
            return
                "<Folder name=\"" + SecurityElement.Escape(Name) + "\">"+
                    ChildrenCodeHieriarchy()+
                "\r\n</Folder>";
        }
        /// <summary>
        /// Reads elements until the end tag named XmlTag: each Folder is parsed recursively, any
        /// other element as a leaf.
        /// </summary>
        protected static void FromCodeHierarchyReadChildren(ref XmlReader XmlCode,AbstractedTreeTrunk TElement,string XmlTag)
        {
            NextXmltag(ref XmlCode);
            while (XmlCode.Name!=XmlTag || XmlCode.NodeType!=XmlNodeType.EndElement)
            {
                if (XmlCode.Name=="Folder")
                {
                    TElement.AddChild(AbstractedTreeTrunk.FromCodeHierarchy(ref XmlCode));
                }
                else
                {
                    TElement.AddChild(AbstractedTreeLeaf.FromCodeHierarchy(ref XmlCode));
                }
                
                NextXmltag(ref XmlCode);
            }
        }

        public static AbstractedTreeTrunk FromCodeHierarchy(ref XmlReader XmlCode)
        {
            // The reader must be on the Folder start tag, since the name is read from it before
            // the children.
            AbstractedTreeTrunk result = new AbstractedTreeTrunk(XmlCode.GetAttribute("name"));
            FromCodeHierarchyReadChildren(ref XmlCode, result, "Folder");
            return result;
        }
    }
}
