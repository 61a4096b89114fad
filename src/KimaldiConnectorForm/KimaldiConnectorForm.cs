/*
 * Shows a device's name and IP in two labels stacked in one window, and also uses the name as the
 * window title.
 */
using System.Windows.Forms;

namespace KimaldiConnectorForm
{
    /// <summary>
    /// The window of a Kimaldi connector: shows the device's name and IP.
    /// </summary>
    public class KimaldiConnectorForm : Form
    {
        #region private fields
        Label _devNameLabel = new Label();
        Label _devIpLabel = new Label();
        #endregion

        public KimaldiConnectorForm(KimaldiConnector connector)
        {
            // Places the IP label directly below the name label, using the name label's bounds at
            // this moment; it does not follow later changes in that label's size.
            _devIpLabel.Top = _devNameLabel.Bottom;
            Controls.Add(_devNameLabel);
            Controls.Add(_devIpLabel);
        }

        #region public properties
        public string DevName
        {
            get { return _devNameLabel.Text; }
            set
            {
                _devNameLabel.Text = value;
                Text = value;
            }
        }

        public string DevIp
        {
            get { return _devIpLabel.Text; }
            set { _devIpLabel.Text = value; }
        }
        #endregion
    }
}
