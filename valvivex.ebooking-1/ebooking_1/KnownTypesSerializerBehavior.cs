using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace valvivex.ebooking_1
{
	/// <summary>
	/// Serializer of an operation that knows the operation's known types (the contract's ServiceKnownType, e.g. XmlElement returned
	/// as object by PerformAppointmentRequestOperation). Mono's WCF hands them to the serializers of asynchronous operations only;
	/// the host gives this behavior to the operations that have no serializer behavior of their own.
	/// </summary>
	internal class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
	{
		private readonly OperationDescription operation;

		public KnownTypesSerializerBehavior(OperationDescription operation)
			: base(operation)
		{
			this.operation = operation;
			MaxItemsInObjectGraph = int.MaxValue;   // as the serializers Mono makes without this behavior
		}

		public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
		{
			var types = new List<Type>(operation.KnownTypes);
			if (knownTypes != null)
				types.AddRange(knownTypes);
			return base.CreateSerializer(type, name, ns, types);
		}
	}
}
