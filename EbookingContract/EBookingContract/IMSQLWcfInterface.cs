/*
 * WCF service contract with a single generic operation: NetDo takes a routine name and sixteen
 * by-reference object slots, so values flow both ways, and it returns an object.
 */
using System;

using System.ServiceModel;

namespace EbookingContract
{
    [ServiceContract(Namespace = "http://cz.valvivex.com/")]
    public interface IMSQLWcfInterface
    {
        /// <summary>
        /// ServiceKnownType lets the serializer accept string[] and object[] where the declared
        /// type is only object.
        /// </summary>
        [ServiceKnownType(typeof(string[]))]
        [ServiceKnownType(typeof(object[]))]
        [OperationContract]
        object NetDo(String routine,
                     ref object v1,
                     ref object v2,
                     ref object v3,
                     ref object v4,
                     ref object v5,
                     ref object v6,
                     ref object v7,
                     ref object v8,
                     ref object v9,
                     ref object v10,
                     ref object v11,
                     ref object v12,
                     ref object v13,
                     ref object v14,
                     ref object v15,
                     ref object v16);
    }
}
