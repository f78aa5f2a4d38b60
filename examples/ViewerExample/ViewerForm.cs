using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Viewer.Example
{
    /// <summary>
    /// A tree of the folders and units of one code hierarchy, with its counts in a status line.
    /// </summary>
    public partial class ViewerForm : Form
    {
        public ViewerForm(CodeHierarchyToTreeView viewer)
        {
            this.InitializeComponent();
            this.treeView.Nodes.Add(viewer.GetTreeView());
            this.labelStatus.Text = "Program: " + viewer.ProgramName + " | Tool: " + viewer.CreatorTool +
                " | Units: " + viewer.TotalUnitsAmount + " | Failed: " + viewer.TotalFailedUnitsAmount +
                " | Languages: " + Stats(viewer.ProgrammingLanguagesStats) + " | Types: " + Stats(viewer.UnitsTypesStats);
        }

        private static string Stats(Dictionary<string, int> stats)
        {
            return string.Join(", ", stats.Select(stat => stat.Key + " " + stat.Value));
        }
    }
}
