using System.Threading.Tasks;

public static class TaskLogExtension
{
    /// <summary>Lets the task run on; if it fails, its exception is logged.</summary>
    public static void ContinueLogException(this Task task)
    {
        task.ContinueWith(t => SLog.Exception(t.Exception.InnerException ?? t.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }
}
