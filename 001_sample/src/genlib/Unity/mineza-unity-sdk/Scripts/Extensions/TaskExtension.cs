namespace MINEZA
{
  using System;
  using System.Threading.Tasks;
  using MINEZA.Utils;

  public static class TaskExtension
  {
    /// <summary>
    /// Mainly for one liners
    /// </summary>
    public static  T Out<T>(this T me,out T @out) where T:MinezaResponse
    {
      return @out=me;
    }

    // return the result of the first task after all's complete
    public static async Task<T> WaitAllAndFirst<T>(this Task<T>[] result)
    {
      foreach(var t in result)
      {
        // A fault in an earlier task throws here, leaving later tasks unawaited.
        await t;
      }

      // An empty array throws here.
      return result[0].Result;
    }

    public static bool IsOk(this Task task)
    {
      if(task.IsFaulted)
      {
        Logger.Exception(task.Exception.InnerException);
        return false;
      }
      else if(task.IsCanceled){
        return false;
      }

      // A task still running also counts as ok.
      return true;
    }
  }
}
