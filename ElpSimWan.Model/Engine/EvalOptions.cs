using Newtonsoft.Json;

namespace ElpSimWan.Model.Engine
{
    public class EvalOptions
    {
        public string EngineVersion { get; set; }
        public int EvalDataType { get; set; }
        public int EvalType { get; set; }
        public bool GenImitateScore { get; set; }
        public string id { get; set; }
        public string path { get; set; }
        public string User { get; set; }

        // The JSON the server receives as "evaloptions".
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    // TTS settings of a record.
    public class TTSSentenses
    {
    }
}
