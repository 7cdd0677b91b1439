/*
 * Formats three-column fixed-width text rows and adds or relabels child nodes of a tree node. In
 * update mode the node helper rewrites the next existing child and advances a caller-held counter,
 * so repeated calls walk the children in order.
 */
#pragma warning disable 0168
#pragma warning disable 0219
#pragma warning disable 0612

using calvivelCommonLib;
using System.Windows.Forms;

namespace galneTra.Prog {
    public partial class FormProg01 : FormWithReturnCode {
        /// <summary>
        /// COL_W needs at least three widths; a true flag right-aligns its column. Example: width 5
        /// gives "ab" as "   ab" and "abcdefg" as "abcde".
        /// </summary>
        private string buildDataAuditSubtree_formatRiga(int[] COL_W, string col1, bool bAlignRight1, string col2, bool bAlignRight2, string col3, bool bAlignRight3) {
            string addLineText = "";
            string curField;
            if (bAlignRight1 == true) {
                curField = col1.PadLeft(COL_W[0], ' ');
            } else {
                curField = col1.PadRight(COL_W[0], ' ');
            }
            // Padding never shortens a string, so text longer than the width is cut here, keeping
            // its leading characters.
            if (curField.Length > COL_W[0]) {
                curField = curField.Substring(0, COL_W[0]);
            }
            addLineText += curField;
            if (bAlignRight2 == true) {
                curField = col2.PadLeft(COL_W[1], ' ');
            } else {
                curField = col2.PadRight(COL_W[1], ' ');
            }
            if (curField.Length > COL_W[1]) {
                curField = curField.Substring(0, COL_W[1]);
            }
            addLineText += curField;
            if (bAlignRight3 == true) {
                curField = col3.PadLeft(COL_W[2], ' ');
            } else {
                curField = col3.PadRight(COL_W[2], ' ');
            }
            if (curField.Length > COL_W[2]) {
                curField = curField.Substring(0, COL_W[2]);
            }
            addLineText += curField;
            return addLineText;
        }
        private System.Windows.Forms.TreeNode buildDataAuditSubtree_addNode(bool bOnlyUpdateText, System.Windows.Forms.TreeNode root, ref int rootChild, string msg) {
            System.Windows.Forms.TreeNode n = null;
            if (bOnlyUpdateText == true) {
                // Uses the index before incrementing it; enough children must already exist, or
                // the indexer throws.
                n = root.Nodes[rootChild++];
                n.Text = msg;
            } else {
                n = root.Nodes.Add(msg);
            }
            return n;
        }
    }
}
