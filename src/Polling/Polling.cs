using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using _Common.Survey.Helpers;

namespace _Common.Survey.Polling {
    /// <summary>
    /// Signature of Polling.PollingFinishedEvent. The screens' handlers take no arguments and read
    /// the results from the Polling object.
    /// </summary>
    internal delegate void PollingFinishedDelegate();

    /// <summary>
    /// One asynchronous read of the total station ("gun") over a serial port. The port comes from
    /// the settings node /EFBMetaData/Polling (attributes port, baud, and timeout in milliseconds).
    /// The instrument is sent one GSI-style request line, "GET/M/WI21/WI22/WI31/WI32" (measure
    /// angles and distances) or "GET/I/WI21/WI22" (angles only), and answers one line of GSI-8
    /// words such as "21.324+12345060": word index, four info characters the last of which is the
    /// unit, sign and eight digits. Words: 21 horizontal angle, 22 zenith angle (unit 4, dddmmss
    /// and tenths of a second), 31 slope distance, 32 horizontal distance (unit 0 metres or 1
    /// feet, three decimals).
    /// </summary>
    internal class Polling {
        #region Constants
        /// <summary>
        /// Metres in one US survey foot.
        /// </summary>
        private const double MetresPerFoot = 1200.0 / 3937.0;
        #endregion

        #region Results
        /// <summary>
        /// True when the poll produced no data. StatusMessage then says why.
        /// </summary>
        internal bool Cancelled;
        /// <summary>
        /// Shown on the screen's message bar. Never null; "" after a good read.
        /// </summary>
        internal string StatusMessage = "";

        internal int HDeg;
        internal int HMin;
        internal double HSec;
        internal int VDeg;
        internal int VMin;
        internal double VSec;
        /// <summary>
        /// Horizontal and slope distance in feet.
        /// </summary>
        internal double HD;
        internal double SD;
        /// <summary>
        /// Horizontal and slope distance in metres.
        /// </summary>
        internal double HD_M;
        internal double SD_M;
        #endregion

        /// <summary>
        /// Raised exactly once for each ObservePoint that did not return cancelled, later and on
        /// the UI thread: with the results, or with Cancelled set after a timeout or a bad reply.
        /// </summary>
        internal event PollingFinishedDelegate PollingFinishedEvent;

        #region Private Variables
        private _Application App;
        private SerialPort Port;
        /// <summary>
        /// Number of words the request asked for.
        /// </summary>
        private int RequestedWords;
        /// <summary>
        /// The reply line, set by the reader thread; null when nothing arrived.
        /// </summary>
        private string Reply;
        /// <summary>
        /// Why the reader thread got no reply.
        /// </summary>
        private string ReadFailure = "";
        #endregion

        #region Constructors
        /// <summary>
        /// Cancels at once when the settings name no port.
        /// </summary>
        internal Polling(_Application app) {
            this.App = app;
            XmlNode node = app.Settings_XML.SelectSingleNode("/EFBMetaData/Polling");
            string port_name = XmlHelper.GetAttributeValue(node, "port");
            if (port_name == "") {
                this.Cancelled = true;
                this.StatusMessage = "No Gun Port Set!";
                return;
            }
            this.Port = new SerialPort(port_name, XmlHelper.GetAttributeIntValue(node, "baud", 9600));
            this.Port.NewLine = "\r\n";
            this.Port.ReadTimeout = XmlHelper.GetAttributeIntValue(node, "timeout", 5000);
            this.Port.WriteTimeout = this.Port.ReadTimeout;
        }
        #endregion

        #region Polling
        /// <summary>
        /// Opens the port and sends the request for the mode (HVD, HD, HV, H, VD, D). The angles
        /// are always asked for, since H and HD modes take the telescope face from V. The reply is
        /// awaited on a background thread. When the port cannot be used the poll cancels here and
        /// no event follows.
        /// </summary>
        internal void ObservePoint(string mode) {
            string request = "GET/I/WI21/WI22";
            this.RequestedWords = 2;
            if (mode.IndexOf("D") > -1) {
                request = "GET/M/WI21/WI22/WI31/WI32";
                this.RequestedWords = 4;
            }
            try {
                this.Port.Open();
                this.App.PollingLog_AddSendCommandLog(this.App.TS_Make, "ObservePoint", "Send Request", request);
                this.Port.WriteLine(request);
            }
            catch (Exception exception) {
                this.Port.Close();
                this.Cancelled = true;
                this.StatusMessage = "Gun Port Error: " + exception.Message;
                return;
            }
            Thread reader = new Thread(new ThreadStart(this.ReadReply));
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// Runs on the reader thread: waits for the reply line up to the timeout, then hands over
        /// to the UI thread.
        /// </summary>
        private void ReadReply() {
            try {
                this.Reply = this.Port.ReadLine();
            }
            catch (TimeoutException) {
                this.ReadFailure = "Gun Not Responding";
            }
            catch (Exception exception) {
                this.ReadFailure = "Gun Port Error: " + exception.Message;
            }
            this.Port.Close();
            this.App.MainForm.BeginInvoke(new MethodInvoker(this.FinishPoll));
        }

        /// <summary>
        /// Runs on the UI thread: logs and parses the reply, then raises the event.
        /// </summary>
        private void FinishPoll() {
            if (this.Reply == null) {
                this.Cancelled = true;
                this.StatusMessage = this.ReadFailure;
            }
            else {
                this.App.PollingLog_AddReceiveLog(this.App.TS_Make, "ObservePoint", "Read Reply", this.Reply);
                if (this.ParseReply(this.Reply) != this.RequestedWords) {
                    this.Cancelled = true;
                    this.StatusMessage = "Bad Gun Reply: " + this.Reply;
                }
            }
            if (this.PollingFinishedEvent != null) {
                this.PollingFinishedEvent();
            }
        }
        #endregion

        #region Parsing
        /// <summary>
        /// Fills the results from the GSI words of the reply. Returns the number of words read, or
        /// -1 at the first word that is not one of the four or not in its unit.
        /// </summary>
        private int ParseReply(string reply) {
            int count = 0;
            foreach (string word in reply.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
                long value;
                if (word.Length < 8 || !Int64.TryParse(word.Substring(6), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value)) {
                    return -1;
                }
                char unit = word[5];
                switch (word.Substring(0, 2)) {
                    case "21":
                        if (!SplitAngle(value, unit, out this.HDeg, out this.HMin, out this.HSec)) {
                            return -1;
                        }
                        break;
                    case "22":
                        if (!SplitAngle(value, unit, out this.VDeg, out this.VMin, out this.VSec)) {
                            return -1;
                        }
                        break;
                    case "31":
                        if (!ToFeetAndMetres(value, unit, out this.SD, out this.SD_M)) {
                            return -1;
                        }
                        break;
                    case "32":
                        if (!ToFeetAndMetres(value, unit, out this.HD, out this.HD_M)) {
                            return -1;
                        }
                        break;
                    default:
                        return -1;
                }
                count++;
            }
            return count;
        }

        /// <summary>
        /// Unit 4: dddmmsss, the last digit tenths of a second.
        /// </summary>
        private static bool SplitAngle(long value, char unit, out int deg, out int min, out double sec) {
            deg = (int)(value / 100000);
            min = (int)(value / 1000 % 100);
            sec = (value % 1000) / 10.0;
            return unit == '4';
        }

        /// <summary>
        /// Unit 0: millimetres; unit 1: thousandths of a foot.
        /// </summary>
        private static bool ToFeetAndMetres(long value, char unit, out double feet, out double metres) {
            feet = value / 1000.0;
            metres = value / 1000.0;
            if (unit == '0') {
                feet = metres / MetresPerFoot;
            }
            else {
                metres = feet * MetresPerFoot;
            }
            return unit == '0' || unit == '1';
        }
        #endregion
    }
}
