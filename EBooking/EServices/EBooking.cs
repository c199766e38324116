/*
 * Builds and reads the JSON and XML payloads exchanged to synchronize appointments.
 * GetPendingAppointmentsServerResult wraps a server XmlElement and splits its appointmentCreate,
 * appointmentDelete and appointmentUpdate sections into SynchroCreateParam, SynchroDeleteParam and
 * SynchroUpdateParam objects, batching creates and deletes by 50 children. Each param turns its
 * element into JSON through GenerateInputParameter and names its operation in EsOperationName, and
 * the create param hands returned appointment uids back through ApplyResult.
 * StateCallCustomfunctionResult reads an asynchronous call reply, exposing its fields only when
 * the operation is StateCallCustomfunctionAsync, and can re-wrap that JSON as XML.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.IO;

using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using cz.valvivex.com.EBooking;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;
using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EBooking.EServices
{
	/// <summary>
	/// Builds JSON parameters from appointment XML, with its trace output gated by the two
	/// BooleanSwitch fields.
	/// </summary>
	public class EsJsonConverter
	{
		/// <summary>
		/// Trace switches are named after the class in lower case, the second with a Data suffix;
		/// the default value "1" turns them on unless configuration sets them otherwise.
		/// </summary>
		private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(EsJsonConverter).Name.ToLowerInvariant(), 
			"Protokoluje rozhranni " + typeof(EsJsonConverter).ToString(), "1");
		private static BooleanSwitch ssIntfData = new BooleanSwitch(typeof(EsJsonConverter).Name.ToLowerInvariant() + "Data",
			"Protokoluje rozhranni " + typeof(EsJsonConverter).ToString() + " Data", "1");

		/// <summary>
		/// Returns {vxinstitutionuid, appointmentreceipt:[...]} with one array entry per receipt in
		/// enumeration order, and an empty array for an empty sequence. The inline lambda is
		/// invoked at once, so the array is built inside the JProperty constructor.
		/// </summary>
		public static JObject GenerateAcceptRejectParameter(string vxInstitutionUid, IEnumerable<IAppointmentReceipt> appointmentElements)
		{
			JObject result;

			JObject output = new JObject(new JProperty("vxinstitutionuid", vxInstitutionUid), new JProperty("appointmentreceipt", ((Func<JArray>)(() =>
			{
				JArray appointmentreceiptJArray = new JArray();
				foreach (IAppointmentReceipt appointmentE in appointmentElements)
				{
					XmlElement e = appointmentE.Element;
					Trace.WriteLineIf(ssIntfData.Enabled, string.Format("[{2}]appointmentE.OuterXml|{0}|{1}",System.DateTime.Now.ToString("o"),e.OuterXml,ssIntfData.DisplayName));

					// Setting omitRootObject to true drops the element's own name, so
					// <appointment><a>1</a></appointment> becomes {"a":"1"} rather than
					// {"appointment":{"a":"1"}}.
					JObject appointmentJObject = JObjectParser.Parse(JsonConvert.SerializeXmlNode(e, Newtonsoft.Json.Formatting.None, true));

					// objversion is stripped from each receipt before it is added; Remove does
					// nothing when the property is absent.
					appointmentJObject.Remove("objversion");
					appointmentreceiptJArray.Add(appointmentJObject);
				}
				return appointmentreceiptJArray;
			}))()));

			result = output;
			return result;
		}
	}

	/// <summary>
	/// Read-only view over the JSON reply of an asynchronous custom-function call, whose reply
	/// fields are keyed on the operation value StateCallCustomfunctionAsync.
	/// </summary>
	public class StateCallCustomfunctionResult : IStateCallCustomfunctionResult
	{
		protected JObject json;

		public StateCallCustomfunctionResult(JObject json)
		{
			this.json = json;
		}

		/// <summary>
		/// Returns asynccookie only when operation matches StateCallCustomfunctionAsync ignoring
		/// case, so "statecallcustomfunctionasync" also matches; otherwise the result is null. The
		/// json field must not be null here.
		/// </summary>
		public string AsyncToken
		{
			get
			{
				string asyncToken = null;
				if (json.GetValue("operation") is JToken operationJ)
				{
					if (
						(json.GetValue("asynccookie") is JToken asynccookieJ) &&
						string.Compare(operationJ.Value<string>(), "StateCallCustomfunctionAsync", true) == 0)
					{
						asyncToken = asynccookieJ.Value<string>();
					}
				}
				return asyncToken;
			}
		}

		/// <summary>
		/// Uses the same operation check as AsyncToken but reads callResult.
		/// </summary>
		public string CallResult
		{
			get
			{
				string callResult = null;
				if (json.GetValue("operation") is JToken operationJ)
				{
					if (
						(json.GetValue("callResult") is JToken callResultJ) &&
						string.Compare(operationJ.Value<string>(), "StateCallCustomfunctionAsync", true) == 0)
					{
						callResult = callResultJ.Value<string>();
					}
				}
				return callResult;
			}
		}

		/// <summary>
		/// Returns an error only if returnParamJson holds errorcontext, errormessage and
		/// moduleerrorcode, all non-null; a reply carrying just an error message gives null.
		/// </summary>
		public IDpError DpError
		{
			get
			{
				IDpError error = null;
				if (ReturnParamJson is JObject returnParamJson)
				{
					DpErrorImpl dpErrorImpl;
					if (
						(dpErrorImpl = new DpErrorImpl(returnParamJson)).ErrorContext != null &&
						(dpErrorImpl).ErrorMessage != null &&
						(dpErrorImpl).ModuleErrorCode != null
					)
					{
						error = dpErrorImpl;
					}
				}

				return error;
			}
		}

		/// <summary>
		/// Function and Operation return null both for a null json and for a missing property.
		/// </summary>
		public string Function
		{
			get
			{
				string result = null;
				if (json != null)
				{
					result = json.Value<string>("function");
				}
				return result;
			}
		}

		public JObject Json
		{
			get
			{
				return json;
			}
		}

		public string JsonString
		{
			get
			{
				return json.ToString(Newtonsoft.Json.Formatting.Indented);
			}
		}

		public string Operation
		{
			get
			{
				string result = null;
				if (json != null)
				{
					result = json.Value<string>("operation");
				}
				return result;
			}
		}

		/// <summary>
		/// Null when the operation does not match or when returnParamJson is not a JSON object, for
		/// example a string or an array.
		/// </summary>
		public JObject ReturnParamJson
		{
			get
			{
				JObject returnParamJson = null;
				if (json.GetValue("operation") is JToken operationJ)
				{
					if (
						(json.GetValue("returnParamJson") is JToken returnParamJsonJ) &&
						string.Compare(operationJ.Value<string>(), "StateCallCustomfunctionAsync", true) == 0)
					{
						returnParamJson = returnParamJsonJ as JObject;
					}
				}
				return returnParamJson;
			}
		}

		/// <summary>
		/// Succeeds only when operation and asynccookie are both present and the operation matches,
		/// so a created result always passes the AsyncToken check.
		/// </summary>
		public static bool TryCreate(JObject json, out EServices.StateCallCustomfunctionResult result)
		{
			result = null;

			if (
				json.GetValue("operation") is JToken operationJ &&
				json.GetValue("asynccookie") is JToken asynccookieJ &&
				string.Compare(operationJ.Value<string>(), "StateCallCustomfunctionAsync", true) == 0
			)
			{
				result = new EServices.StateCallCustomfunctionResult(json);
			}

			return result != null;
		}

		/// <summary>
		/// Wraps the whole JSON under a getPendingAppointmentRequests root, so DeserializeXmlNode
		/// gets a single root element, and returns that element.
		/// </summary>
		public XmlElement GenerateElement()
		{
			return JsonConvert.DeserializeXmlNode(
				new JObject(new JProperty("getPendingAppointmentRequests", this.json)).ToString()).DocumentElement;
		}

		public override string ToString()
		{
			return $"StateCallCustomfunctionResult|{AsyncToken}";
		}
		/// <summary>
		/// Reads the three error fields straight from returnParamJson on every access.
		/// </summary>
		private class DpErrorImpl : IDpError
		{
			JObject returnParamJson;

			public DpErrorImpl(JObject returnParamJson)
			{
				this.returnParamJson = returnParamJson;
			}

			public string ErrorContext
			{
				get
				{
					return returnParamJson.Value<string>("errorcontext");
				}
			}

			public string ErrorMessage
			{
				get
				{
					return returnParamJson.Value<string>("errormessage");
				}
			}

			public string ModuleErrorCode
			{
				get
				{
					return returnParamJson.Value<string>("moduleerrorcode");
				}
			}
		}
	}

	/// <summary>
	/// Wraps a server reply element and reads its sections on each property access, so repeated
	/// reads re-run the XPath queries and build new objects.
	/// </summary>
	public class GetPendingAppointmentsServerResult
	{
		XmlElement el;
		public GetPendingAppointmentsServerResult(XmlElement el)
		{
			this.el = el;
		}

		/// <summary>
		/// Deserializes the affectedDateSegmentRefs child as a DateSegmentRef array; a missing
		/// child gives null, and so does any exception, which is traced.
		/// </summary>
		public DateSegmentRef[] AffectedDateSegmentRefs
		{
			get
			{
				XmlElement affectedDateSegmentRefsE = (el.SelectSingleNode("affectedDateSegmentRefs") as XmlElement);
				DateSegmentRef[] affectedDateSegmentRefs;
				try
				{
					if (affectedDateSegmentRefsE != null)
					{
						DataContractSerializer serializer = new DataContractSerializer(typeof(DateSegmentRef[]));
						using (MemoryStream memStm = new MemoryStream())
						{
							StringReader stringReader = new StringReader(affectedDateSegmentRefsE.OuterXml);
							XmlReaderSettings settings = new XmlReaderSettings() { CloseInput = false };
							using (XmlReader ro = XmlReader.Create(stringReader, settings))
							{
								// Passing false for verifyObjectName lets the root element keep
								// its own name instead of the name the serializer expects for the
								// array type.
								affectedDateSegmentRefs = serializer.ReadObject(ro, false) as DateSegmentRef[];
							}
						}
					}
					else
					{
						affectedDateSegmentRefs = null;
					}
                }
                catch (Exception ex)
				{
					Trace.WriteLine(ex.ToString());
					affectedDateSegmentRefs = null;
				}
				return affectedDateSegmentRefs;
			}
		}
		/// <summary>
		/// Empty string when the computer attribute is absent.
		/// </summary>
		public string ComputerName
		{
			get
			{
				return el.GetAttribute("computer");
			}
		}
		public XmlElement El
		{
			get
			{
				return this.el;
			}
		}
		/// <summary>
		/// Uses only the first appointmentCreate child, unbatched.
		/// </summary>
		public SynchroCreateParam GetSynchroCreateParam
		{
			get
			{
				SynchroCreateParam result = null;
				if (el.SelectSingleNode("appointmentCreate") is XmlElement appointmentCreateE)
				{
					result = new SynchroCreateParam(appointmentCreateE);
				}
				return result;
			}
		}


		/// <summary>
		/// Splits the child elements of the first appointmentCreate into groups by index / 50, so
		/// 120 children give batches of 50, 50 and 20, each rewrapped in its own appointmentCreate
		/// element. A missing or childless section yields an empty array.
		/// </summary>
		public SynchroCreateParam[] GetSynchroCreateParamArray
		{
			get
			{
				List<SynchroCreateParam> results = new List<SynchroCreateParam>();
				if (!(el.SelectSingleNode("appointmentCreate") is XmlElement)) return results.ToArray();
				foreach (List<XElement> elmContent in XElement.Parse(((XmlElement)(el.SelectSingleNode("appointmentCreate"))).OuterXml).Elements().ToList().Select((x, i) => new { Index = i, Value = x }).GroupBy(x => x.Index / 50).Select(x => x.Select(v => v.Value).ToList()).ToList())
				{
					XElement ll = new XElement("appointmentCreate", elmContent.Select(x => x));
					// Each batch is read into a new XmlDocument, which gives an XmlElement
					// detached from the server reply.
					results.Add(new SynchroCreateParam(((Func<XElement, XmlElement>)((XElement x) => (new XmlDocument().ReadNode(ll.CreateReader()) as XmlElement)))(ll)));
				}
				return results.ToArray();
			}
		}

		public SynchroDeleteParam GetSynchroDeleteParam
		{
			get
			{
				SynchroDeleteParam result = null;
				if (el.SelectSingleNode("appointmentDelete") is XmlElement appointmentDeleteE)
				{
					result = new SynchroDeleteParam(appointmentDeleteE);
				}
				return result;
			}
		}

		/// <summary>
		/// Applies the same batching by 50 as GetSynchroCreateParamArray to appointmentDelete.
		/// </summary>
		public SynchroDeleteParam[] GetSynchroDeleteParamArray
		{
			get
			{
				List<SynchroDeleteParam> results = new List<SynchroDeleteParam>();
				if (!(el.SelectSingleNode("appointmentDelete") is XmlElement)) return results.ToArray();
				foreach (List<XElement> elmContent in XElement.Parse(((XmlElement)(el.SelectSingleNode("appointmentDelete"))).OuterXml).Elements().ToList().Select((x, i) => new { Index = i, Value = x }).GroupBy(x => x.Index / 50).Select(x => x.Select(v => v.Value).ToList()).ToList())
				{
					XElement ll = new XElement("appointmentDelete", elmContent.Select(x => x));
					results.Add(new SynchroDeleteParam(((Func<XElement, XmlElement>)((XElement x) => (new XmlDocument().ReadNode(ll.CreateReader()) as XmlElement)))(ll)));
				}
				return results.ToArray();
			}
		}

		/// <summary>
		/// Creates one param per nested appointmentUpdate/appointmentUpdate element, in document
		/// order; if there are none, the array is empty.
		/// </summary>
		public SynchroUpdateParam[] GetSynchroUpdateParam
		{
			get
			{
				Queue<SynchroUpdateParam> results = new Queue<SynchroUpdateParam>();
				foreach (XmlElement appointmentUpdate in (el.SelectNodes("appointmentUpdate/appointmentUpdate")))
				{
					SynchroUpdateParam result = new SynchroUpdateParam(appointmentUpdate);
					results.Enqueue(result);
				}
				return results.ToArray();
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0031:Použít podmíněný operátor null", Justification = "<Pending>")]
		public bool IsGetPendingAppointmentsError
		{
			get
			{
				return GetEsErrors().Any(esError => "getpendingappointments".Equals(esError.Function));
			}
		}

		/// <summary>
		/// Lazy: the XPath runs when enumeration starts, not when the method is called, and again
		/// on every new enumeration.
		/// </summary>
		public IEnumerable<AppointmentRequest> GetAppointmentRequests()
		{
			XmlNodeList selResult = this.El.SelectNodes("returnParamJson/appointmentrequest");
			for (int i = 0; i < selResult.Count; ++i)
			{
				AppointmentRequest item = new AppointmentRequest((XmlElement)(selResult[i]));
				yield return item;
			}
		}
		public IEnumerable<IEservicesError> GetEsErrors()
		{
			XmlNodeList selResult = this.El.SelectNodes("esError");
			for (int i = 0; i < selResult.Count; ++i)
			{
				EservicesErrorXmlWrapper item = new EservicesErrorXmlWrapper((XmlElement)(selResult[i]));
				yield return item;
			}
		}
	}

	/// <summary>
	/// Create operation whose element holds appointment children that are sent as
	/// createEsAppointments.
	/// </summary>
	public class SynchroCreateParam : ISynchroParam
	{
		private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(SynchroCreateParam).Name.ToLowerInvariant(), 
			"Protokoluje rozhranni " + typeof(SynchroCreateParam).ToString(), "1");
		private static BooleanSwitch ssIntfData = new BooleanSwitch(typeof(SynchroCreateParam).Name.ToLowerInvariant() + "Data",
			"Protokoluje rozhranni " + typeof(SynchroCreateParam).ToString() + " Data", "1");

		public readonly XmlElement Element;

		public SynchroCreateParam(XmlElement oprationE)
		{
			this.Element = oprationE;
		}

		/// <summary>
		/// Reports no dates for any create param.
		/// </summary>
		public IEnumerable<DateTime> AffectedDates {
			get {
				return Enumerable.Empty<DateTime>();
			}
		}
		/// <summary>
		/// Prefixes the element XML with an XML comment naming the operation, e.g.
		/// &lt;!--createEsAppointments--&gt; followed by the appointmentCreate markup, so the same
		/// XML under different operations gives different values.
		/// </summary>
		public string BlacklistValue
		{
			get
			{
				return "<!--" + this.EsOperationName + "-->" + this.Element.OuterXml;
			}
		}

		public string EsOperationName
		{
			get
			{
				return "createEsAppointments";
			}
		}

		/// <summary>
		/// True if at least one appointment child has a broker child element.
		/// </summary>
		public bool IsBroker
		{
			get
			{
				return Element.SelectSingleNode("appointment[broker]") != null;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return this.Element.SelectSingleNode("appointment") == null;
			}
		}

		/// <summary>
		/// Accepts appointmentreceipt either as an array or as a single object, which is wrapped in
		/// a one-item array; if it is absent, nothing happens. Each receipt is matched to an
		/// appointment by its appointmentidais text, and its appointmentuid is set on an
		/// AppointmentRequest wrapping that element; receipts with no match are skipped.
		/// </summary>
		public void ApplyResult(JObject resultJ)
		{
			JArray appointmentreceiptJObjectsJArray = resultJ["appointmentreceipt"] is JArray appointmentreceiptArray ?
					appointmentreceiptArray : (resultJ["appointmentreceipt"] != null ? new JArray(resultJ["appointmentreceipt"]) : null);

			if (appointmentreceiptJObjectsJArray != null)
			{
				foreach (JToken appointmentreceiptJToken in appointmentreceiptJObjectsJArray)
				{
					string appointmentidais = appointmentreceiptJToken["appointmentidais"].Value<string>();
					string appointmentuid = appointmentreceiptJToken["appointmentuid"].Value<string>();

					XmlElement appointmentE = Element.SelectSingleNode(
						string.Format(@"appointment[appointmentidais/text()='{0}']", appointmentidais)
					) as XmlElement;
					if (appointmentE != null)
					{
						AppointmentReceipt appointmentRequest = new AppointmentRequest(appointmentE);
						appointmentRequest.AppointmentUid = appointmentuid;
					}
				}
			}
		}

		/// <summary>
		/// Produces {vxinstitutionuid, appointment:[...]} with one root-less JSON object per
		/// appointment child, in document order; with no children, the array is empty.
		/// </summary>
		public JObject GenerateInputParameter(string vxInstitutionUid)
		{
			JObject result = new JObject(new JProperty("vxinstitutionuid", vxInstitutionUid), new JProperty("appointment", ((Func<JArray>)(() =>
			{
				JArray appointmentJArray = new JArray();
				foreach (XmlElement appointmentE in this.Element.SelectNodes("appointment"))
				{
					Trace.WriteLineIf(ssIntfData.Enabled, string.Format("[{2}]appointmentE.OuterXml|{0}|{1}",System.DateTime.Now.ToString("o"),appointmentE.OuterXml,ssIntfData.DisplayName));

					JObject appointmentJObject = JObjectParser.Parse(JsonConvert.SerializeXmlNode(appointmentE, Newtonsoft.Json.Formatting.None, true));

					appointmentJArray.Add(appointmentJObject);
				}
				return appointmentJArray;
			}))()));
			return result;
		}
	}

	/// <summary>
	/// Delete operation, sent as rejectEsAppointments through the shared accept/reject parameter of
	/// EsJsonConverter.
	/// </summary>
	public class SynchroDeleteParam : ISynchroParam
	{
		public readonly XmlElement Element;

		public SynchroDeleteParam(XmlElement oprationE)
		{
			this.Element = oprationE;
		}

		public IEnumerable<DateTime> AffectedDates {
			get {
				return Enumerable.Empty<DateTime>();
			}
		}
		public string BlacklistValue
		{
			get
			{
				return "<!--" + EsOperationName + "-->" + Element.OuterXml;
			}
		}

		public string EsOperationName
		{
			get
			{
				return "rejectEsAppointments";
			}
		}

		public bool IsEmpty
		{
			get
			{
				return this.Element.SelectSingleNode("appointment") == null;
			}
		}

		/// <summary>
		/// Lazily wraps each appointment child in an AppointmentRequest; the XPath runs again on
		/// each enumeration.
		/// </summary>
		public IEnumerable<IAppointmentReceipt> GenerateAppointmentElements()
		{
			foreach (XmlElement appointmentE in this.Element.SelectNodes("appointment"))
			{
				AppointmentRequest appointmentRequest = new AppointmentRequest(appointmentE);
				yield return appointmentRequest;
			}
		}

		/// <summary>
		/// GenerateAcceptRejectParameter serializes each wrapper's Element and drops its
		/// objversion.
		/// </summary>
		public JObject GenerateInputParameter(string vxInstitutionUid)
		{
			return EsJsonConverter.GenerateAcceptRejectParameter(vxInstitutionUid, GenerateAppointmentElements());
		}
	}

	/// <summary>
	/// Update operation that pairs an old and a new version of one appointment.
	/// </summary>
	public class SynchroUpdateParam : ISynchroParam
	{
		public readonly XmlElement Element;

		public SynchroUpdateParam(XmlElement oprationE)
		{
			this.Element = oprationE;
		}

		public IEnumerable<DateTime> AffectedDates {
			get {
				return Enumerable.Empty<DateTime>();
			}
		}
		public string BlacklistValue
		{
			get
			{
				return "<!--" + EsOperationName + "-->" + Element.OuterXml;
			}
		}

		public string EsOperationName
		{
			get
			{
				return "adjustEsAppointment";
			}
		}

		public bool IsBroker
		{
			get
			{
				return Element.SelectSingleNode("appointment[broker]") != null;
			}
		}

		/// <summary>
		/// The appointment with updaterole old becomes appointmentreceipt and the one with
		/// updaterole new becomes appointment, both serialized without their root element name.
		/// </summary>
		public JObject GenerateInputParameter(string vxInstitutionUid)
		{
			XmlNode appointmentreceiptE = this.Element.SelectSingleNode("appointment[@updaterole='old']");
			XmlNode appointmentE = this.Element.SelectSingleNode("appointment[@updaterole='new']");
			string appointmentreceiptString = JsonConvert.SerializeXmlNode(appointmentreceiptE, Newtonsoft.Json.Formatting.None, true);
			string appointmentString = JsonConvert.SerializeXmlNode(appointmentE, Newtonsoft.Json.Formatting.None, true);
			JObject appointmentreceiptJ = JObjectParser.Parse(appointmentreceiptString);
			JObject appointmentJ = JObjectParser.Parse(appointmentString);
			return new JObject(new JProperty("vxinstitutionuid", vxInstitutionUid), new JProperty("appointmentreceipt", appointmentreceiptJ), new JProperty("appointment", appointmentJ));
		}
	}

	/// <summary>
	/// Pairs an OperationType with appointment requests; the array is kept by reference, so changes
	/// to it show up in AppointmentReceipts.
	/// </summary>
	public class AppointmentRequestOperation
	{
		AppointmentRequest[] appointmentRequests;

		public AppointmentRequestOperation(OperationType operationType, AppointmentRequest[] appointmentRequests)
		{
			this.Operation = operationType;
			this.appointmentRequests = appointmentRequests;
		}

		/// <summary>
		/// Yields each request as an IAppointmentReceipt, deferred until enumeration.
		/// </summary>
		public IEnumerable<IAppointmentReceipt> AppointmentReceipts
		{
			get
			{
				foreach (var item in appointmentRequests)
				{
					yield return item;
				}
			}
		}

		public OperationType Operation { get; private set; }
	}
}
