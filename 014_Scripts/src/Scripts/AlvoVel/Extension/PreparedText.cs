using UnityEngine.UI;

namespace AlvoVel
{
    /// <summary>
    /// A Text whose first text is a format: SetFormat writes the format filled with its arguments.
    /// </summary>
    public class PreparedText : Text
    {
        string format;

        public void SetFormat(params object[] args)
        {
            if (format == null) format = text;
            text = format.ToFormat(args);
        }
    }
}
