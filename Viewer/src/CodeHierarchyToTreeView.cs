using GenericUnits.CodeHierarchy;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Viewer
{
    /// <summary>
    /// Class that ties together the parsing of the CodeHierarchy and the displaying of it on a TreeView.
    /// </summary>
    public class CodeHierarchyToTreeView
    {
        #region Properties

        /// <summary>
        /// (Protected <see langword="set"/>) The path to the XML file of the CodeHierarchy.
        /// </summary>
        public String CodeHierarchyPath { get; protected set; }
        /// <summary>
        /// The Graph/AST for the CodeHierarchy.
        /// </summary>
        protected AbstractedTreeDevice ParsedCodeHierarchy;

        /// <summary>
        /// Count of the leaf nodes of the CodeHierarchy tree
        /// </summary>
        public int TotalUnitsAmount { get; private set; }

        /// <summary>
        /// Count of the leaf nodes of the CodeHierarchy tree that have no AST. Failed at being processed by the processors.
        /// </summary>
        public int TotalFailedUnitsAmount { get; private set; }

        /// <summary>
        /// The Program Name from the <see cref="ParsedCodeHierarchy"/>.
        /// </summary>
        public String ProgramName { get; private set; }

        /// <summary>
        /// The Tool that created the CodeHierarchy.
        /// </summary>
        public String CreatorTool { get; private set; }

        /// <summary>
        /// The Statistics about the Programming Languages used to compile this <see cref="ParsedCodeHierarchy"/>. The key is the Language string, the value is the amount of occurencies of the key.
        /// </summary>
        public Dictionary<String, int> ProgrammingLanguagesStats { get; private set; }

        /// <summary>
        /// The Statistics about the Unit Types used in the <see cref="ParsedCodeHierarchy"/>. The key is the Unit Type string, the value is the amount of occurencies of the key.
        /// </summary>
        public Dictionary<String, int> UnitsTypesStats { get; private set; }

        #endregion
        #region Constructors

        ///<summary>Default constructor</summary>
        ///<param name="CodeHierarchyPath">The path to the XML file of the CodeHierarchy.</param>
        public CodeHierarchyToTreeView(String CodeHierarchyPath)
        {
            // A path to a missing file is rejected as well, although the message names only null
            // or empty.
            if (String.IsNullOrEmpty(CodeHierarchyPath) || !File.Exists(CodeHierarchyPath))
                throw new InvalidOperationException("The parameter CodeHierarchyPath cannot be null or empty");
            this.CodeHierarchyPath = CodeHierarchyPath;
            this.ParsedCodeHierarchy = null;
            this.ProgramName = null;
            this.CreatorTool = null;
            TotalUnitsAmount = 0;
            TotalFailedUnitsAmount = 0;
            ProgrammingLanguagesStats = new Dictionary<string, int>();
            UnitsTypesStats = new Dictionary<string, int>();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Parses the CodeHierarchy to its <see cref="ParsedCodeHierarchy"/> representation, if not previously done.
        /// </summary>
        public void Parse()
        {
            // The parsed result is cached, so later calls reuse it even if the file has changed on
            // disk.
            if(this.ParsedCodeHierarchy == null)
                ParsedCodeHierarchy = AbstractCodeHierarchy.FromCodeHierarchy(CodeHierarchyPath);
        }

        /// <summary>
        /// Decorates a Leaf in the <see cref="TreeNode"><paramref name="ViewElement"/></see> according to the definition of leaf in the <see cref="AbstractedTreeElement"><paramref name="CodeHierarchyElement"/></see>,
        /// And increments the <see cref="ProgrammingLanguagesStats"/> and the <see cref="UnitsTypesStats"/>
        /// </summary>
        /// <param name="CodeHierarchyElement">The AbstractedTreeElement in the <see cref="ParsedCodeHierarchy"/></param>
        /// <param name="ViewElement">The TreeNode to decorate in the TreeView</param>
        protected void DecorateLeaf(AbstractedTreeElement CodeHierarchyElement, TreeNode ViewElement)
        {
            // Only leaves are counted and tagged; trunks pass through untouched, so
            // TotalUnitsAmount equals the number of leaves copied.
            if (CodeHierarchyElement is AbstractedTreeLeaf)
            {
                AbstractedTreeLeaf cLeaf = CodeHierarchyElement as AbstractedTreeLeaf;
                TotalUnitsAmount++;
                // A leaf without an XML filename has no AST, which is what counts as a failed
                // unit; it is still counted in the totals and stats below.
                if (String.IsNullOrEmpty(cLeaf.XmlFilename))
                {
                    TotalFailedUnitsAmount++;
                    ViewElement.ForeColor = Color.Red;
                }
                // Dictionary rejects a null key, so a leaf with a null Language or Type throws
                // here after the unit counters were already incremented.
                if (!ProgrammingLanguagesStats.ContainsKey(cLeaf.Language))
                    ProgrammingLanguagesStats.Add(cLeaf.Language, 0);
                ProgrammingLanguagesStats[cLeaf.Language]++;

                if (!UnitsTypesStats.ContainsKey(cLeaf.Type))
                    UnitsTypesStats.Add(cLeaf.Type, 0);
                UnitsTypesStats[cLeaf.Type]++;

                // The Tag keeps the source leaf so a selected node can be mapped back to its unit;
                // trunk nodes keep a null Tag.
                ViewElement.Tag = cLeaf;
            }
        }

        /// <summary>
        /// Copies all the <see cref="AbstractedTreeElement"/> nodes into <see cref="TreeNode"/>s, and adds them to the <paramref name="ViewElement"><see cref="TreeNode"/></paramref>.
        /// </summary>
        /// <param name="CodeHierarchyElement">The initial <see cref="AbstractedTreeElement"/> to process the inner nodes from.
        /// <para></para>If it is of type <see cref="AbstractedTreeTrunk"/>, it will be recursively passed through this method.</param>
        /// <param name="ViewElement">The parent element of the inner nodes, that will be contained in the result of this method.</param>
        /// <param name="AddToViewTree">Flag to indicate whether to add the <paramref name="ViewElement"><see cref="TreeNode"/></paramref> to the Tree, for filling purposes.
        ///                             Should be default <see langword="true"/>. This parameter exists to solve the issue of the root node.
        /// </param>
        protected void CopyInnerNodes(AbstractedTreeElement CodeHierarchyElement, TreeNode ViewElement, bool AddToViewTree = true)
        {
            TreeNode cNode = null;
            // When true, a new child node is created and becomes the parent for this element's
            // children; when false, the given node itself is the parent.
            if (AddToViewTree)
            {
                cNode = ViewElement.Nodes.Add(CodeHierarchyElement.Name);
                DecorateLeaf(CodeHierarchyElement, cNode);
            }
            else
                cNode = ViewElement;
            if (CodeHierarchyElement is AbstractedTreeTrunk)
            {
                foreach (AbstractedTreeElement cChild in (CodeHierarchyElement as AbstractedTreeTrunk).Children)
                {
                    // Recursion depth follows the hierarchy depth; every child is added with
                    // AddToViewTree left true.
                    CopyInnerNodes(cChild, cNode);
                }
            }
        }

        /// <summary>
        /// Gets the root TreeNode representing the <see cref="ParsedCodeHierarchy"/>.
        /// </summary>
        /// <returns>The root TreeNode.</returns>
        public TreeNode GetTreeView()
        {
            this.Parse();

            // Counters and stats start again at each call, so a second call on the same instance
            // counts its leaves once.
            TotalUnitsAmount = 0;
            TotalFailedUnitsAmount = 0;
            ProgrammingLanguagesStats = new Dictionary<string, int>();
            UnitsTypesStats = new Dictionary<string, int>();
            ProgramName = ParsedCodeHierarchy.DeviceName;
            CreatorTool = ParsedCodeHierarchy.WorkbenchVersion;

            TreeNode rootNode = new TreeNode(ParsedCodeHierarchy.DeviceName);
            // Passing false makes the children hang directly under rootNode instead of under a
            // duplicate device node; the device itself is never decorated or counted.
            CopyInnerNodes(ParsedCodeHierarchy, rootNode, false);

            // Only the root is expanded, so just the first level of units shows at first.
            rootNode.Expand();
            return rootNode;
        }
        #endregion

    }
}
