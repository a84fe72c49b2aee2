/*
 * Declares a public RestClient class whose only member is an empty parameterless constructor.
 */
using System.Web;
using System.Xml.Serialization;

namespace RestSharp
{
    public class RestClient
    {
        public RestClient()
        {

        }
    }
};
