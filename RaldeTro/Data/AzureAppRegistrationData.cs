namespace RaldeTro.Data
{
    /// <summary>
    /// Basic application Informations
    /// </summary>
    public class AzureAppRegistrationData
    {
        public string Tenant;
        public string AppName;
        public string AppPath;
    }
}
