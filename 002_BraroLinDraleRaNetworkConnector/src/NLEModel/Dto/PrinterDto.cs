namespace BraroLin.DraleRa.NetworkConnector.NLEModel.Dto
{
    /// <summary>
    /// Printer entry. IsLicensed marks a printer that is not registered in the licence.
    /// </summary>
    public class PrinterDto
    {
        
        public string PrinterName { get; set; }
        /// <summary>
        /// Признак того, что этот принтер можно передать в сервис как сервисный, но он не зарегистрирован в лицензии
        /// </summary>
        public bool IsLicensed { get; set; }
    }
}
