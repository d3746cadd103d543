/// <summary>
/// A Log method takes an MSBuild build message argument and accesses a member of it.
/// </summary>
class Logger
{
    void Log(Microsoft.Build.Framework.BuildMessageEventArgs message)
    {
        message.
    }
}
