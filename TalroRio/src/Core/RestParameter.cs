using RestSharp;

namespace TalroRio.Core
{
    // A parameter of a Network.Post request.
    public class RestParameter : Parameter
    {
        public RestParameter(string name, object value, ParameterType type) : base(name, value, type)
        {
        }
    }
}
