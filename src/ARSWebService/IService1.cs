/*
 * WCF service contract: GetData takes an int, GetDataUsingDataContract a CompositeType.
 */
using System.ServiceModel;

namespace ARSWebService
{
    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        string GetData(int value);

        [OperationContract]
        CompositeType GetDataUsingDataContract(CompositeType composite);

    }
  
}
