/*
 * Constructs the dialog; InitializeComponent creates its controls and timers and wires their
 * events.
 */
using System.Windows.Forms;

namespace Updater
{
    public partial class FormProcessTermination : Form
    {
        public FormProcessTermination()
        {
            // Must run before showing, since the Shown handler starts these timers.
            InitializeComponent();
        }
    }
}
