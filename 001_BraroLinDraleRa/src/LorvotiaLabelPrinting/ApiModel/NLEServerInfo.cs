namespace BraroLin.DraleRa.LorvotiaLabelPrinting.ApiModel
{
    /// <summary>
    /// Подключение к ЦУ, хранится в регистре NLEInfo
    /// </summary>
    public class NLEServerInfo
    {
        public string User { get; set; }
        public string Password { get; set; }
        public string ServerAddress { get; set; }
        public bool IsConnected { get; set; }
    }
}
