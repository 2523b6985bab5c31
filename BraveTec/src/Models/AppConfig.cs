namespace BraveTec.Models
{
    /// <summary>
    /// The program's settings, read from AppConfig.json beside it.
    /// </summary>
    public class AppConfig
    {
        public bool IsEnabledLog { get; set; }
    }
}
