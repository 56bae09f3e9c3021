// Stand-in for the office program's import log messages (Brimeto.Vce.Data.LogMessage). Not the real one.
namespace Brimeto.Vce.Data.LogMessage
{
    public enum ReportMessageType
    {
        Error = 0,
        Warning = 1,
        Information = 2,
        Info = Information,
    }
}
