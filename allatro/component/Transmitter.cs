using System;
using System.ComponentModel;
using System.Data;
using System.Net.Sockets;

namespace allatro.component
{
    public class Transmitter : System.ComponentModel.Component
    {
        private System.ComponentModel.IContainer components;
        private TcpClient client;
        private NetworkStream netstream;
        private System.IO.StreamWriter sw;

        /// <summary>
        /// Default endpoint. Set ip and port before calling connect() to reach a different one.
        /// </summary>
        private string _ip = "169.254.2.2";
        private int _port = 9999;

        public Transmitter()
        {
            // This call is required by the Windows.Forms Component Designer.
            InitializeComponent();
        }

        public Transmitter(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                disconnect();
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        /// <summary>
        /// Opens a connection to ip address.
        /// </summary>
        public bool connect()
        {
            bool success = true;
            // A connection already open is closed first.
            disconnect();
            try
            {
                // The TcpClient constructor resolves the address and connects synchronously, so
                // this call blocks until it connects or fails. Any exception, such as an
                // unreachable host or a bad address, is reported only as a false return.
                client = new TcpClient(_ip, _port);
                sw = new System.IO.StreamWriter(client.GetStream());
            }
            catch
            {
                success = false;
            }
            return success;
        }

        public void disconnect()
        {
            if (client == null) 
            {
                return;
            }
            try 
            {
                // The writer is closed before the client so that any buffered text can still be
                // written to the stream. Errors during close are ignored so that disconnect never
                // throws.
                sw.Close();
                client.Close();
            } 
            catch { }
            // Lines added from now on are dropped.
            client = null;
            sw = null;
        }

        public String ip
        {
            get 
            {
                return _ip;
            }
            set
            {
                _ip = value;
            }
        }

        public int port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        public void addData(string s)
        {
            // When connect() has not succeeded, or after disconnect(), the line is silently
            // dropped rather than raising an error.
            if (client != null && sw != null)
            {
                sw.WriteLine(s);
                // Flushing after every line sends each line immediately instead of holding it in
                // the writer's buffer.
                sw.Flush();
            }
        }

    }
}
