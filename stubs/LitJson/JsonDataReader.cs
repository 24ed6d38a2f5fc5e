// Stand-in for the LitJson fork's JsonDataReader: reads a JsonData tree for JsonMapper.ToObject<T>.
namespace LitJson
{
    public class JsonDataReader
    {
        internal readonly JsonData m_Data;

        public JsonDataReader(JsonData data) { m_Data = data ?? new JsonData(); }
    }
}
