/*
 * Base of every tree node: a required non-empty name, a parent settable only once, and the reader
 * step shared by the parsers.
 */
using System;
using System.Xml;

namespace GenericUnits.CodeHierarchy
{
    public abstract class AbstractedTreeElement
    {
        public abstract string ToCodeHierarchy();


        private AbstractedTreeTrunk _Parent;
        public AbstractedTreeTrunk Parent
        {
            get
            {
                return _Parent;
            }
            // Throws once a parent is set, so a node belongs to one trunk only; resetting it to
            // null then throws too.
            set
            {
                if(Parent!=null)
                {
                    throw new InvalidOperationException("One AbstractedTreeElement cannot have more than One parent");
                }
                _Parent = value;
            }
        }
        public string Name { get; protected set; }

        public AbstractedTreeElement(string Name)
        {
            if (string.IsNullOrEmpty(Name))
            {
                throw new InvalidOperationException("name parameter cannot be null nor empty");
            }
            Parent = null;
            this.Name = Name;
        }

        /// <summary>
        /// Skips text, whitespace and other nodes up to the next start or end element, or to end of
        /// input.
        /// </summary>
        protected static void NextXmltag(ref XmlReader Xml)
        {
            while (Xml.Read() && !((Xml.NodeType == XmlNodeType.Element) || (Xml.NodeType == XmlNodeType.EndElement)))
            {
            }
        }

    }
}
