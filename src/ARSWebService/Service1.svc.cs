/*
 * A sample WCF service. GetData puts the number into a fixed sentence, and
 * GetDataUsingDataContract appends "Suffix" to StringValue when BoolValue is true and returns the
 * same object. CompositeType is the serialisable type exchanged, with defaults true and "Hello ".
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ARSWebService
{
    public class Service1 : IService1
    {
        public string GetData(int value)
        {
            return string.Format("You entered: {0}", value);
        }

        public CompositeType GetDataUsingDataContract(CompositeType composite)
        {
            if (composite == null)
            {
                throw new ArgumentNullException("composite");
            }
            // With the defaults, StringValue "Hello " becomes "Hello Suffix".
            if (composite.BoolValue)
            {
                composite.StringValue += "Suffix";
            }
            return composite;
        }
    }

    // 使用下面示例中说明的数据约定将复合类型添加到服务操作。
    [DataContract]
    public class CompositeType
    {
        bool boolValue = true;
        string stringValue = "Hello ";

        [DataMember]
        public bool BoolValue
        {
            get { return boolValue; }
            set { boolValue = value; }
        }

        [DataMember]
        public string StringValue
        {
            get { return stringValue; }
            set { stringValue = value; }
        }
    }
}
