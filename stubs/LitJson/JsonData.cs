// Stand-in for the LitJson fork's JSON value.
namespace LitJson
{
    public class JsonData
    {
    }
}
