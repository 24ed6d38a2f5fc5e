/// <summary>
/// Log levels, from the most to the least verbose: SLogger writes a record when <c>SLogger.logType &lt;= level</c>.
/// Console writes everything to the console.
/// </summary>
public enum SLogType
{
	Console,
	Development,
	Debug,
	Info,
	Warning,
	Error,
}

/// <summary>A logger (SLogger).</summary>
public interface ISLog
{
}
