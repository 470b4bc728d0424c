using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

internal sealed partial class MessageDialog : Form
{
    /// <summary>
    /// Builds the dialog in code. The label sits right of the 48x48 icon; buttons other than OK and
    /// YesNo get no setup here.
    /// </summary>
    public MessageDialog(string text, string cap, string icon, MessageBoxButtons button)
    {
        var message = new Label();
        var icons = new PictureBox();

        SuspendLayout();
        icons.Image = GetIconImage(icon);
        icons.Location = new Point(8, 8);
        icons.Size = new Size(48, 48);
        icons.TabStop = false;

        message.Location = new Point(64, 24);
        message.Size = new Size(310, 114);
        message.Text = text;

        switch (button)
        {
            case MessageBoxButtons.OK:
                initOK();
                break;
            case MessageBoxButtons.YesNo:
                initYesNo();
                break;
        }

        // Base size 5x13 sets the scale the fixed coordinates were laid out for.
        this.AutoScaleBaseSize = new Size(5, 13);
        ClientSize = new Size(388, 197);
        Controls.AddRange(new Control[] { message, icons });
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Text = cap;
        StartPosition = FormStartPosition.CenterScreen;
        TopMost = true;
        // Ends the layout suspension begun above without forcing an immediate layout pass.
        ResumeLayout(false);
    }
}
