namespace allatro {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Tool > Other Tools.
    /// </summary>
    public class Tools : System.Windows.Forms.Form {
        public Tools() {
            this.Text = "Tools";
        }
    }
}
