/*
 * Writes a small code hierarchy file and checks the tree built from it: folders become nodes in
 * file order, the protected block shows in red, and the device name, creator version, unit and
 * failure counts and the per-language and per-type counts all come from the same file.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Viewer;
using Xunit;

namespace Tests
{
    public class ViewerTests
    {
        [Fact]
        public void TreeViewShowsFoldersUnitsFailuresAndStats()
        {
            string file = Path.Combine(TestSupport.NewFolder(), "codeHierarchy.xml");
            File.WriteAllText(file, "<Device name=\"Conveyor\" cputype=\"cpu\"><Project name=\"sample\" /><Portal identifier=\"V15\" tooltarget=\"V15\" />" +
                "<Folder name=\"Program blocks\"><OB name=\"Main\" language=\"LAD\" file=\"Main.xml\" /><Folder name=\"Drives\">" +
                "<FB name=\"Motor\" language=\"SCL\" file=\"Motor.xml\" /><FC name=\"Secret\" language=\"STL\" protected=\"yes\" /></Folder></Folder>" +
                "<Folder name=\"PLC tags\"><TT name=\"Tags\" file=\"Tags.xml\" /></Folder></Device>");
            CodeHierarchyToTreeView viewer = new CodeHierarchyToTreeView(file);

            TreeNode root = viewer.GetTreeView();

            Assert.Equal(new[] { "Program blocks", "PLC tags" }, root.Nodes.Cast<TreeNode>().Select(node => node.Text));
            // Program blocks, then its second child Drives, then Drives' second child Secret.
            TreeNode secret = root.Nodes[0].Nodes[1].Nodes[1];
            Assert.Equal(new object[] { "Secret", Color.Red }, new object[] { secret.Text, secret.ForeColor });
            Assert.NotEqual(Color.Red, root.Nodes[0].Nodes[1].Nodes[0].ForeColor);
            // Four units are counted, Main, Motor, Secret and Tags, and Secret is the only
            // failure.
            Assert.Equal(new object[] { "Conveyor", "V15", 4, 1 }, new object[] { viewer.ProgramName, viewer.CreatorTool, viewer.TotalUnitsAmount, viewer.TotalFailedUnitsAmount });
            Assert.Equal("LAD 1, SCL 1, STL 1, TT 1", string.Join(", ", viewer.ProgrammingLanguagesStats.Select(stat => stat.Key + " " + stat.Value)));
            // Types are listed in the order they first appear in the file, not alphabetically.
            Assert.Equal("OB 1, FB 1, FC 1, TT 1", string.Join(", ", viewer.UnitsTypesStats.Select(stat => stat.Key + " " + stat.Value)));
        }
    }
}
