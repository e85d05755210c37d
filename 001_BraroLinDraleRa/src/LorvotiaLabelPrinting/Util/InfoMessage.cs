/*
 * Carries message text, an integer message type, version, product ID, device ID and URL, none of
 * which are interpreted here.
 */
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Util
{
    public class InfoMessage
    {
        #region Public Properties

        public string Message { get; set; }

        public int MessageType { get; set; }

        public string Version { get; set; }

        public string ProductID { get; set; }

        public string DeviceId { get; set; }

        public string Url { get; set; }

        #endregion Public Properties
    }
}
