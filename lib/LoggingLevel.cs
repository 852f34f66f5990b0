namespace KubeOps.Commons.Interface.Logging
{
    /// <summary>
    /// Log levels, from the fewest messages to the most.
    /// </summary>
    public enum LoggingLevel
    {
        ERROR,
        WARNING,
        INFO,
        DEBUG1,
        DEBUG2,
        DEBUG3
    }
}
