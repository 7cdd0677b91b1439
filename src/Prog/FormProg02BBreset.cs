/*
 * Declares an empty Windows Forms window with only a default constructor.
 */
using System.Windows.Forms;

namespace galneTra.Prog
{
    public class FormProg02BBreset : Form
    {
    
        public FormProg02BBreset()
        {
        }
      
    }

        
}
