namespace TollXpertICDApiService.Helper
{
    /// <summary>
    /// Log areas passed to Common.WriteLog, valued after its switch.
    /// </summary>
    public class WriteLogType
    {
        public const int Pullerrtask = 2;
        public const int Violation = 5;
        public const int Blacklist = 7;
    }
}
